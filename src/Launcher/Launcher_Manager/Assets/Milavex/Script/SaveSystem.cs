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
        string _path = File_DataPath;

        if(File.Exists(_path))
        {
            try
            {
                PlayerData _data = JsonUtility.FromJson<PlayerData>(File.ReadAllText(_path));

                return _data;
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
