/*
 * Holds the launcher's persisted state as public fields. On Start it writes defaults (version
 * 0.0.1) when no save file exists, or loads the file otherwise; after 0.1 seconds it calls
 * Launcher.AfterStart, which reads these fields to run login and version checks. SavePlayer and
 * LoadPlayer go through SaveSystem.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class Player : MonoBehaviour
{
    private Launcher _launcher;
    public GameObject Target;

    private string File_DataPath = "C:/Users/Public/VelraRix/player.rzz";



    public string Version_Launcher;
    public bool New_Launcher;
    public string Initial_Path;
    public string Account_Name;
    public string Account_Password;
    public string Account_Code;
    public string Account_Day;
    public string Account_Month;
    public string Account_Year;
    public bool IsLogin;

    private void Start()
    {
        _launcher = Target.GetComponent<Launcher>();

        if (!File.Exists(File_DataPath))
        {
            Version_Launcher = "0.0.1";
            New_Launcher = false;
            SavePlayer();
            StartCoroutine(Wait());
        }
        else
        {
            LoadPlayer();
            StartCoroutine(Wait());
        }
    }

    public void SavePlayer()
    {
        SaveSystem.SavePlayer(this);
    }

    public void LoadPlayer()
    {
        PlayerData _data = SaveSystem.LoadPlayer();

        // A missing or unreadable file leaves every field at its current value.
        if (_data == null)
        {
            return;
        }

        Version_Launcher = _data.Version_Launcher;
        New_Launcher = _data.New_Launcher;
        Initial_Path = _data.Initial_Path;
        Account_Name = _data.Account_Name;
        Account_Password = _data.Account_Password;
        Account_Code = _data.Account_Code;
        Account_Day = _data.Account_Day;
        Account_Month = _data.Account_Month;
        Account_Year = _data.Account_Year;
        IsLogin = _data.IsLogin;
    }

    /// <summary>
    /// Both start paths end here, so AfterStart runs exactly once per Player start.
    /// </summary>
    IEnumerator Wait()
    {
        yield return new WaitForSeconds(0.1f);
        _launcher.AfterStart();
    }
}
