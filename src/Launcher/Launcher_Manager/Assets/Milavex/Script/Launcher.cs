/*
 * Drives the launcher window. After Player loads saved state it calls AfterStart, which either
 * shows the login or registration panel or, once logged in, starts ControlVersion. On a normal run
 * ControlVersion clears Temp_Path and CheckVersion compares a downloaded version string with the
 * saved one, then offers an update or the games button. An update spans two launches:
 * DownloadAndUpdate fetches and unpacks the package into Temp_Path, sets New_Launcher, saves and
 * quits through a batch file; on the next start ControlVersion copies the unpacked files into
 * Initial_Path, clears the flag and restarts. Update refreshes account and birthday display every
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Launcher : MonoBehaviour
{
    // Riferimenti della cartella di Launcher //
    [Header("Launcher")]
    public string Version_Url = "URL_DEL_FILE_VERSIONE";
    public string Download_Url = "URL_DEI_FILE_PROGRAMMA";
    public string Temp_Path = "URL_DEL_TEMP_FILES";

    /// <summary>
    /// Same save file that SaveSystem writes; DeleteData removes it.
    /// </summary>
    private string File_DataPath = "C:/Users/Public/VelraRix/player.rzz";

    // Info //
    [Header("EXTRA")]
    public GameObject Target;
    private Player _player;

    private int Current_Year;
    private string Latest_Version;
    public Slider Progress_Bar;
    public Text Kb;
    public GameObject New_Version;
    public Transform Loading;
    private bool Start_Loading;
    public Text Launcher_Version;
    public GameObject Button_Games;

    // PulsantiLinK //
    [Header("Extra Link")]
    public string Web_Site;
    public string News_1;
    public string News_2;
    public string Social_1;
    public string Social_2;
    public string Social_3;
    public string Extra_1;

    [Header("User Data")]
    public Text User_Name;
    public Text User_Password;
    public Text User_Code;

    // Account //
    private bool IsLogged;
    private bool IsLogin;
    public GameObject Account_Image;

    public GameObject Login;
    public Text Account_Name;
    public Text Account_Password;
    public GameObject Login_Button;

    public GameObject Registrer;
    public Text Create_Account_Name;
    public Text Create_Account_Password;
    private bool IsRegistrer;

    /// <summary>
    /// Toogle sets indices 0 and 1, so at least two entries are needed.
    /// </summary>
    public GameObject[] Image_Toogle;
    public GameObject Mex_Error_Account;
    public GameObject Account_Birthday;

    public GameObject Birthday_Button;
    public Text _Day, _Month, _Year;

    /// <summary>
    /// Halves the current screen resolution into a window, e.g. 1920x1080 becomes a 960x540
    /// windowed screen.
    /// </summary>
    private void Start()
    {
        Current_Year = System.DateTime.Now.Year;

        Resolution _resolution = Screen.currentResolution;
        int _width = _resolution.width;
        int _height = _resolution.height;
        Screen.SetResolution(_width / 2, _height / 2, false);
        _player = Target.GetComponent<Player>();
    }

    /// <summary>
    /// Called by Player after loading and again by ButtonLogin and ButtonRegistrer. A saved
    /// Player.IsLogin (the Toogle flag) or a successful ButtonLogin lets it start the version
    /// check, show the account image and save; otherwise LogIn chooses a panel.
    /// </summary>
    public void AfterStart()
    {
        if(_player.IsLogin)
        {
            IsLogin = true;
        }

        if (IsLogin)
        {
            StartCoroutine(ControlVersion());
            Account_Image.SetActive(true);
            IsLogged = true;
            _player.SavePlayer();
        }
        else
        {
            LogIn();
        }
    }

    private void Update()
    {
        if (Start_Loading)
        {
            Loading.transform.rotation *= Quaternion.Euler(0, 0, -1f);
        }

        // While the registration panel is open, typed name and password are copied into Player
        // every frame, so ButtonRegistrer saves whatever is in the fields.
        if(IsRegistrer)
        {
            _player.Account_Name = Create_Account_Name.text;
            _player.Account_Password = Create_Account_Password.text;
        }

        if(IsLogged)
        {
            User_Name.text = _player.Account_Name;
            User_Password.text = _player.Account_Password;
            User_Code.text = _player.Account_Code;
        }

        // The birthday is treated as set once Account_Day is non-empty; SetBirthday stores all
        // three parts together.
        if(_player.Account_Day != "")
        {
            Birthday_Button.SetActive(false);
            Account_Birthday.SetActive(true);
            Account_Birthday.GetComponent<Text>().text = _player.Account_Day + " / " + _player.Account_Month + " / " + _player.Account_Year; 
        }
        else
        {
            Birthday_Button.SetActive(true);
            Account_Birthday.SetActive(false);
        }

    }

    /// <summary>
    /// The short delay lets Player finish its own start before its fields are read.
    /// </summary>
    IEnumerator ControlVersion()
    {
        yield return new WaitForSeconds(0.1f);
        Launcher_Version.text = _player.Version_Launcher;

        // New_Launcher is true only after DownloadAndUpdate has unpacked a package and quit, so
        // this branch runs on the launch that follows an update.
        if (_player.New_Launcher)
        {
            if(!Directory.Exists(_player.Initial_Path))
            {
                Directory.CreateDirectory(_player.Initial_Path);
            }

            int Total_Files = Directory.GetFiles(Temp_Path + "/VelraRix-Test", "*.*", SearchOption.AllDirectories).Length;
            Progress_Bar.maxValue = Total_Files;
            int Copied_Files = 0;

            // This pass copies only the top-level files; nested folders and files are handled by
            // the two recursive passes below.
            foreach (string _file in Directory.GetFiles(Temp_Path + "/VelraRix-Test"))
            {
                string File_Name = Path.Combine(_player.Initial_Path, Path.GetFileName(_file));
                File.Copy(_file, File_Name, true);
                Copied_Files++;
                Progress_Bar.value = Copied_Files;
                Kb.text = "Download : " + Copied_Files.ToString() + " / " + Total_Files.ToString();
                yield return null;
            }

            // Directories are recreated first so the recursive File.Copy calls have existing
            // targets; each path is mapped by replacing the temp prefix with Initial_Path.
            foreach (string _directoryPath in Directory.GetDirectories(Temp_Path + "/VelraRix-Test", "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(_directoryPath.Replace(Temp_Path + "/VelraRix-Test", _player.Initial_Path));
            }

            foreach (string _newPath in Directory.GetFiles(Temp_Path + "/VelraRix-Test", "*.*", SearchOption.AllDirectories))
            {
                File.Copy(_newPath, _newPath.Replace(Temp_Path + "/VelraRix-Test", _player.Initial_Path), true);
                Copied_Files++;
                Progress_Bar.value = Copied_Files;
                Kb.text = "Download : " + Copied_Files.ToString() + " / " + Total_Files.ToString();
                yield return null;
            }

            // The flag is cleared and saved before restarting, so the restarted launcher takes the
            // else branch instead of copying again.
            _player.New_Launcher = false;

            _player.SavePlayer();

            System.Diagnostics.Process.Start(Path.Combine(_player.Initial_Path, "RMLauncher.bat"));
            Application.Quit();
        }
        else
        {
            if (Directory.Exists(Temp_Path))
            {
                // Removing leftovers here means a later DownloadAndUpdate extracts into an empty
                // folder, since the two-argument ExtractToDirectory does not overwrite existing
                // files.
                Directory.Delete(Temp_Path, true);
            }

            StartCoroutine(CheckVersion());
        }

    }

    /// <summary>
    /// Downloads a zip from Version_Url into memory and reads each .txt entry; if there are
    /// several, the last one read wins. If there is none, Latest_Version stays unset, differs from
    /// the saved version, and the update offer is shown.
    /// </summary>
    IEnumerator CheckVersion()
    {
        UnityWebRequest versionRequest = UnityWebRequest.Get(Version_Url);
        yield return versionRequest.SendWebRequest();

        if (versionRequest.result != UnityWebRequest.Result.Success)
        {
            Kb.text = "Version Check Failed.";
            // On failure neither the update offer nor the games button is shown.
            yield break;
        }

        using (MemoryStream memoryStream = new MemoryStream(versionRequest.downloadHandler.data))
        {
            using (ZipArchive archive = new ZipArchive(memoryStream))
            {
                foreach (var entry in archive.Entries)
                {
                    // Supponiamo che il file di versione sia un file di testo
                    if (entry.FullName.EndsWith(".txt", System.StringComparison.OrdinalIgnoreCase))
                    {
                        using (StreamReader reader = new StreamReader(entry.Open()))
                        {
                            Latest_Version = reader.ReadToEnd().Trim();
                        }
                    }
                }
            }
        }

        // Plain string comparison: "0.0.2" and "0.0.2 " match only because of the Trim above.
        if (Latest_Version != _player.Version_Launcher)
        {
            New_Version.SetActive(true);
            Start_Loading = true;
        }
        else
        {
            Start_Loading = false;
            Kb.text = "Current Version.";
            Button_Games.SetActive(true);

        }


    }

    public void StartDownload()
    {
        Loading.gameObject.SetActive(true);
        StartCoroutine(DownloadAndUpdate());
    }

    /// <summary>
    /// Streams the package to a zip inside Temp_Path, extracts it, then unpacks two nested zips in
    /// place and deletes them. The actual copy into the install folder happens in ControlVersion on
    /// the next launch.
    /// </summary>
    IEnumerator DownloadAndUpdate()
    {
        Directory.CreateDirectory(Temp_Path);

        UnityWebRequest request = UnityWebRequest.Get(Download_Url);
        string zipPath = Path.Combine(Temp_Path, "VelraRix-Test.zip");

        request.downloadHandler = new DownloadHandlerFile(zipPath);

        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Loading.gameObject.SetActive(false);
            Kb.text = "Download Failed.";
            yield break;
        }

        ZipFile.ExtractToDirectory(Temp_Path + "/VelraRix-Test.zip", Temp_Path);

        // The nested zip paths assume the package layout; a missing nested zip throws and stops
        // the coroutine before anything is saved.
        ZipFile.ExtractToDirectory(Temp_Path + "/VelraRix-Test" + "/UnityDll.zip", Temp_Path + "/VelraRix-Test");
        File.Delete(Temp_Path + "/VelraRix-Test" + "/UnityDll.zip");

        ZipFile.ExtractToDirectory(Temp_Path + "/VelraRix-Test" + "/VelraRixProgram_Data" + "/sharedassets0.assets.resS.zip", Temp_Path + "/VelraRix-Test" + "/VelraRixProgram_Data");
        File.Delete(Temp_Path + "/VelraRix-Test" + "/VelraRixProgram_Data" + "/sharedassets0.assets.resS.zip");

        // The working directory at this moment becomes the install folder that ControlVersion
        // later copies into.
        _player.Initial_Path = Directory.GetCurrentDirectory();

        _player.New_Launcher = true;
        // Saving the new version now means CheckVersion will match it after the restart.
        _player.Version_Launcher = Latest_Version;

        _player.SavePlayer();

        System.Diagnostics.Process.Start(_player.Initial_Path + "/DeleteFiles.bat");
        Application.Quit();
    }

    //Extra_Link
    public void WebSite()
    {
        Application.OpenURL(Web_Site);
    }

    public void News1()
    {
        Application.OpenURL(News_1);
    }

    public void News2()
    {
        Application.OpenURL(News_2);
    }

    /// <summary>
    /// Facebook, Discord and Youtube open Social_1, Social_2 and Social_3 in that order.
    /// </summary>
    public void Facebook()
    {
        Application.OpenURL(Social_1);
    }

    public void Discord()
    {
        Application.OpenURL(Social_2);
    }

    public void Youtube()
    {
        Application.OpenURL(Social_3);
    }

    public void Extra1()
    {
        Application.OpenURL(Extra_1);
    }

    //Account
    private void LogIn()
    {
        if(_player.Account_Name != "")
        {
            Login.SetActive(true);
        }
        else
        {
            RegistrerOn();
        }
    }

    /// <summary>
    /// Exact, case-sensitive comparison with the stored values. On a mismatch the login button is
    /// hidden and the error object shown; nothing in this class shows the button again.
    /// </summary>
    public void ButtonLogin()
    {
        if (Account_Name.text == _player.Account_Name && Account_Password.text == _player.Account_Password)
        {
            Login.SetActive(false);
            IsLogin = true;
            AfterStart();
        }
        else
        {
            Login_Button.SetActive(false);
            Mex_Error_Account.SetActive(true);
        }
    }

    private void RegistrerOn()
    {
        Registrer.SetActive(true);
        IsRegistrer = true;
    }

    /// <summary>
    /// Builds a code of "#" and ten digits, e.g. "#0418273650"; the int overload of Random.Range
    /// excludes its upper bound, so each digit is 0 to 8. After saving, AfterStart finds IsLogin
    /// false (unless the toggle was set) and, with a name now stored, opens the login panel.
    /// </summary>
    public void ButtonRegistrer()
    {
        int One = Random.Range(0, 9);
        int Two = Random.Range(0, 9);
        int Three = Random.Range(0, 9);
        int Four = Random.Range(0, 9);
        int Five = Random.Range(0, 9);
        int Six = Random.Range(0, 9);
        int Seven = Random.Range(0, 9);
        int Eight = Random.Range(0, 9);
        int Nine = Random.Range(0, 9);
        int Ten = Random.Range(0, 9);

        _player.Account_Code = "#" + One.ToString() + Two.ToString() + Three.ToString() + Four.ToString() + Five.ToString() + Six.ToString() + Seven.ToString() + Eight.ToString() + Nine.ToString() + Ten.ToString();

        _player.SavePlayer();

        AfterStart();

        IsRegistrer = false;
        Registrer.SetActive(false);
    }

    /// <summary>
    /// Flips the stay-logged-in flag and both images together. The flag is not saved here; it is
    /// written by the next SavePlayer call, such as the one in AfterStart.
    /// </summary>
    public void Toogle()
    {
        if(_player.IsLogin)
        {
            _player.IsLogin = false;

            Image_Toogle[0].SetActive(false);
            Image_Toogle[1].SetActive(false);
        }
        else
        {
            _player.IsLogin = true;

            Image_Toogle[0].SetActive(true);
            Image_Toogle[1].SetActive(true);
        }
    }

    /// <summary>
    /// With the file gone, the next Player.Start writes fresh defaults and registration starts
    /// again.
    /// </summary>
    public void DeleteData()
    {

        File.Delete(File_DataPath);
        Application.Quit();
    }


    /// <summary>
    /// Day must parse to 1–31 whatever the month, month to 1–12, and year to 1980 through the
    /// current year, so 31/2/2000 passes. Any failure clears all three fields. The original text is
    /// stored, so "05" stays "05".
    /// </summary>
    public void SetBirthday()
    {
        int Day;
        bool CorrectDay = int.TryParse(_Day.text, out Day);

        int Month;
        bool CorrectMonth = int.TryParse(_Month.text, out Month);

        int Year;
        bool CorrectYear = int.TryParse(_Year.text, out Year);

        if(CorrectDay && Day >= 1 && Day <= 31)
        {
            if (CorrectMonth && Month >= 1 && Month <= 12)
            {
                if (CorrectYear && Year >= 1980 &&  Year <= Current_Year)
                {
                    _player.Account_Day = _Day.text;
                    _player.Account_Month = _Month.text;
                    _player.Account_Year = _Year.text;
                    _player.SavePlayer();
                }
                else
                {
                    _Day.text = "";
                    _Month.text = "";
                    _Year.text = "";
                }
            }
            else
            {
                _Day.text = "";
                _Month.text = "";
                _Year.text = "";
            }
        }
        else
        {
            _Day.text = "";
            _Month.text = "";
            _Year.text = "";
        }
        

        
    }

}
