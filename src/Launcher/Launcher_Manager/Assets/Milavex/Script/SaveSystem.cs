/*
 * Stores a PlayerData snapshot as JSON at a fixed path, replacing the file on each save. Load
 * returns null when the file is missing or JsonUtility throws ArgumentException, and
 * Player.LoadPlayer then keeps its values.
 */
using System.IO;
using UnityEngine;

public class SaveSystem
{
    private static string File_DataPath = "C:/Users/Public/VelraRix/player.rzz";

    public static void SavePlayer(Player player)
    {
        PlayerData _data = new PlayerData(player);

        File.WriteAllText(File_DataPath, JsonUtility.ToJson(_data));
    }

    public static PlayerData LoadPlayer()
    {
        if(File.Exists(File_DataPath))
        {
            try
            {
                return JsonUtility.FromJson<PlayerData>(File.ReadAllText(File_DataPath));
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }
        else
        {
            return null;
        }
    }

}
