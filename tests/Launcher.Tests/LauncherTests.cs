// One test for each of the launcher's jobs, then the rules they rest on, through the start's scene,
// each in a working folder of its own with an update server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LauncherTests : IDisposable
{
    /// <summary>
    /// Has no leading slash on Unix, so after the constructor changes the working folder, each test
    /// gets a save folder of its own; the saved file is player.rzz in it.
    /// </summary>
    private const string Folder = "C:/Users/Public/VelraRix/";
    private const string Register = "Launcher.Create_Account_Name=bob|Launcher.Create_Account_Password=pw|Launcher.ButtonRegistrer";
    /// <summary>
    /// Starts with '|' so it can be appended straight after Register; Play splits the joined text
    /// back into single lines.
    /// </summary>
    private const string LogIn = "|Launcher.Account_Name=bob|Launcher.Account_Password=pw|Launcher.ButtonLogin";
    private readonly HttpListener _server = new HttpListener();
    private readonly Dictionary<string, byte[]> _served = new Dictionary<string, byte[]>();
    private readonly StringWriter _output = new StringWriter();
    /// <summary>
    /// xUnit makes a new instance for every test, so each test has its own temporary folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly string _url;

    public LauncherTests()
    {
        // The launcher's relative paths, such as "temp" and the scripts' markers, resolve against
        // this folder.
        Directory.SetCurrentDirectory(_folder);
        Directory.CreateDirectory(Folder);
        // Reachability is static and shared by all tests, and one test turns it off, so it is
        // reset here instead of being read from the machine.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // Output is captured because OpenURL only prints, and the link tests read the last printed
        // line.
        Console.SetOut(_output);
        // Binding to port 0 lets the system pick a free port; it is read and released, then the
        // listener takes it.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        _url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        _server.Prefixes.Add(_url);
        _server.Start();
        // Runs in the background until Dispose closes the listener; nothing awaits it.
        Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext context = await _server.GetContextAsync();
                // The path is looked up without slashes, so a request for /version.zip finds the
                // body stored under "version.zip"; any unknown name is a 404 with an empty body.
                context.Response.StatusCode = _served.TryGetValue(context.Request.Url.AbsolutePath.Trim('/'), out byte[] body) ? 200 : 404;
                await context.Response.OutputStream.WriteAsync(body ?? Array.Empty<byte>());
                context.Response.Close();
            }
        });
    }

    public void Dispose()
    {
        _server.Close();
        // The working folder is moved out first so the process is not left in the folder that is
        // deleted next.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(_folder, true);
    }

    private string Serve(string name, byte[] body)
    {
        _served[name] = body;
        return _url + name;
    }

    private static byte[] Zip(params (string Name, string Text)[] entries)
    {
        MemoryStream stream = new MemoryStream();
        // leaveOpen keeps the stream usable after the archive is disposed; the archive has to be
        // disposed before ToArray so that its directory is written.
        using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            foreach ((string name, string text) in entries)
            {
                using Stream entry = zip.CreateEntry(name).Open();
                // Latin1 maps each byte 0–255 to one character and back, so a zip's bytes can pass
                // through as text; that is how zips are nested in the update test.
                entry.Write(Encoding.Latin1.GetBytes(text));
            }
        }
        return stream.ToArray();
    }

    // An executable that leaves the file marker in the working folder when it is started.
    private static void Script(string path, string marker)
    {
        File.WriteAllText(path, "#!/bin/sh\ntouch " + marker + "\n");
        // SetUnixFileMode is not supported on Windows, so these tests that start scripts need a
        // Unix system with /bin/sh.
        File.SetUnixFileMode(path, (UnixFileMode)0x1ED);
    }

    private static bool Started(string marker)
    {
        // Started processes run outside the frame loop, so the test polls for up to 10 seconds for
        // the marker to appear.
        return SpinWait.SpinUntil(() => File.Exists(marker), 10000);
    }

    private static Scene Play(Scene scene, string lines)
    {
        foreach (string line in lines.Split('|'))
        {
            // Each line gets its 2 seconds of frames before the next one is entered.
            scene.Enter(line);
        }
        return scene;
    }

    private Scene Checked(string served, params string[] settings)
    {
        // The served version.txt holds the given version and a newline. The extra settings come
        // first, then the account is registered and logged in, which leads to the version check.
        return Play(Scene.Load(settings.Append("Launcher.Version_Url=" + Serve("version.zip", Zip(("version.txt", served + "\n")))).ToArray()), Register + LogIn);
    }

    [Fact]
    public void FirstStartWritesTheSaveAndOpensRegistrer()
    {
        Scene scene = Scene.Load();

        Assert.Equal("0.0.1", SaveSystem.LoadPlayer().Version_Launcher);
        Assert.True(scene.Launcher.Registrer.activeSelf);
        // Half of the stub display's 1920 x 1080.
        Assert.Equal((960, 540), (Screen.width, Screen.height));
    }

    [Fact]
    public void SaveThatIsNotJsonIsReadAsNoData()
    {
        // FromJson turns text that is not JSON into an ArgumentException, and the test expects the
        // save to read as null and registration to open.
        File.WriteAllText(Folder + "player.rzz", "not json");

        Assert.True(Scene.Load().Launcher.Registrer.activeSelf);
        Assert.Null(SaveSystem.LoadPlayer());
    }

    [Fact]
    public void RegisterSavesTheAccountAndOpensLogin()
    {
        Scene scene = Play(Scene.Load(), Register);

        PlayerData saved = SaveSystem.LoadPlayer();
        Assert.Equal(("bob", "pw"), (saved.Account_Name, saved.Account_Password));
        Assert.Matches("^#[0-9]{10}$", saved.Account_Code);
        Assert.True(scene.Launcher.Login.activeSelf && !scene.Launcher.Registrer.activeSelf);
    }

    [Fact]
    public void LogInNeedsTheSavedNameAndPassword()
    {
        // Replace only touches LogIn, so the account is registered with "pw" and login is tried
        // with "wrong".
        Scene scene = Play(Scene.Load(), Register + LogIn.Replace("=pw", "=wrong"));

        Assert.False(scene.Launcher.Login_Button.activeSelf || scene.Launcher.Account_Image.activeSelf);
        Assert.True(scene.Launcher.Mex_Error_Account.activeSelf);

        Play(scene, "Launcher.Account_Password=pw|Launcher.ButtonLogin");

        Assert.True(scene.Launcher.Account_Image.activeSelf && !scene.Launcher.Login.activeSelf);
        Assert.Equal(("bob", "pw", SaveSystem.LoadPlayer().Account_Code), (scene.Launcher.User_Name.text, scene.Launcher.User_Password.text, scene.Launcher.User_Code.text));
        Assert.Equal("0.0.1", scene.Launcher.Launcher_Version.text);
    }

    [Fact]
    public void RememberMeSkipsLoginOnTheNextStart()
    {
        // Two clicks turn the toggle back off, so remember-me is not set.
        Scene scene = Play(Scene.Load(), Register + "|Launcher.Toogle|Launcher.Toogle");

        Assert.False(scene.Player.IsLogin || scene.Launcher.Image_Toogle.Any(o => o.activeSelf));

        // A third click turns it on before logging in; the next Load then reads the save and
        // starts without the login panel.
        Play(scene, "Launcher.Toogle" + LogIn);

        Assert.True(scene.Launcher.Image_Toogle.All(o => o.activeSelf));
        scene = Scene.Load();
        Assert.False(scene.Launcher.Login.activeSelf);
        Assert.Equal("0.0.1", scene.Launcher.Launcher_Version.text);
    }

    [Fact]
    public void BirthdayInRangeIsSavedAndShown()
    {
        // The current year is used so the date stays within the accepted range in whatever year
        // the test runs.
        Scene scene = Play(Scene.Load(), Register + "|Launcher._Day=1|Launcher._Month=12|Launcher._Year=" + DateTime.Now.Year + "|Launcher.SetBirthday");

        Assert.Equal("1 / 12 / " + DateTime.Now.Year, scene.Launcher.Account_Birthday.GetComponent<UnityEngine.UI.Text>().text);
        Assert.True(scene.Launcher.Account_Birthday.activeSelf && !scene.Launcher.Birthday_Button.activeSelf);
        Assert.Equal("12", SaveSystem.LoadPlayer().Account_Month);
    }

    [Theory]
    [InlineData("x", "1", "2000")]
    [InlineData("1", "13", "2000")]
    [InlineData("1", "1", "1979")]
    public void BirthdayOutOfRangeIsClearedAndNotSaved(string day, string month, string year)
    {
        // Set as settings before the first frame, so the fields already hold the bad values when
        // SetBirthday runs.
        Scene scene = Play(Scene.Load("Launcher._Day=" + day, "Launcher._Month=" + month, "Launcher._Year=" + year), Register + "|Launcher.SetBirthday");

        Assert.Equal("", scene.Launcher._Day.text + scene.Launcher._Month.text + scene.Launcher._Year.text);
        Assert.Equal("", SaveSystem.LoadPlayer().Account_Day);
        Assert.True(scene.Launcher.Birthday_Button.activeSelf);
    }

    [Theory]
    [InlineData("0.0.1", true)]
    [InlineData("0.0.2", false)]
    public void VersionCheckComparesTheServedVersion(string served, bool same)
    {
        Scene scene = Checked(served);
        Quaternion before = scene.Launcher.Loading.rotation;
        // One more frame shows whether the spinner turns; its rotation changes only when the
        // served version differs.
        Engine.Run(Engine.FrameTime);

        Assert.Equal(same ? "Current Version." : "", scene.Launcher.Kb.text);
        Assert.Equal(same, scene.Launcher.Button_Games.activeSelf);
        Assert.Equal(!same, scene.Launcher.New_Version.activeSelf);
        Assert.Equal(same, before.Equals(scene.Launcher.Loading.rotation));
    }

    [Fact]
    public void VersionCheckThatFailsIsShown()
    {
        // The missing path makes the server answer 404, which the launcher shows as a failed
        // check.
        Scene scene = Play(Scene.Load("Launcher.Version_Url=" + _url + "missing"), Register + LogIn);

        Assert.Equal("Version Check Failed.", scene.Launcher.Kb.text);
        Assert.False(scene.Launcher.Button_Games.activeSelf || scene.Launcher.New_Version.activeSelf);
    }

    [Fact]
    public void DownloadTheUpdateUnpacksItSavesAndQuits()
    {
        Script("DeleteFiles.bat", "deleted");
        // An outer zip holding two inner zips. Their bytes are carried as Latin1 text so Zip can
        // nest them.
        string package = Serve("update.zip", Zip(("VelraRix-Test/UnityDll.zip", Encoding.Latin1.GetString(Zip(("UnityPlayer.dll", "")))), ("VelraRix-Test/VelraRixProgram_Data/sharedassets0.assets.resS.zip", Encoding.Latin1.GetString(Zip(("sharedassets0.assets.resS", ""))))));
        // First tried with a missing URL to see the failure, and only then with the served
        // package.
        Scene scene = Play(Checked("0.0.2", "Launcher.Temp_Path=temp", "Launcher.Download_Url=" + _url + "missing"), "Launcher.StartDownload");

        Assert.False(scene.Launcher.Loading.gameObject.activeSelf || Engine.Quit);
        Assert.Equal("Download Failed.", scene.Launcher.Kb.text);

        Play(scene, "Launcher.Download_Url=" + package + "|Launcher.StartDownload");

        Assert.True(scene.Launcher.Loading.gameObject.activeSelf);
        // Three files means the downloaded package plus the two files unpacked from the inner
        // zips; no inner .zip is left in temp.
        Assert.Equal(3, Directory.GetFiles("temp", "*", SearchOption.AllDirectories).Length);
        Assert.True(File.Exists("temp/VelraRix-Test.zip") && File.Exists("temp/VelraRix-Test/UnityPlayer.dll") && File.Exists("temp/VelraRix-Test/VelraRixProgram_Data/sharedassets0.assets.resS"));
        PlayerData saved = SaveSystem.LoadPlayer();
        Assert.Equal((Directory.GetCurrentDirectory(), true, "0.0.2"), (saved.Initial_Path, saved.New_Launcher, saved.Version_Launcher));
        Assert.True(Started("deleted") && Engine.Quit);
    }

    [Fact]
    public void UpdateIsInstalledOnTheNextStart()
    {
        Directory.CreateDirectory("temp/VelraRix-Test/Data");
        File.WriteAllText("temp/VelraRix-Test/Data/level", "");
        Script("temp/VelraRix-Test/RMLauncher.bat", "restarted");
        // A save saying an update is pending and that it installs to the relative folder
        // "install".
        File.WriteAllText(Folder + "player.rzz", "{\"Version_Launcher\":\"0.0.2\",\"New_Launcher\":true,\"Initial_Path\":\"install\",\"IsLogin\":true}");
        Scene scene = Scene.Load("Launcher.Temp_Path=temp");

        Assert.True(File.Exists("install/RMLauncher.bat") && File.Exists("install/Data/level"));
        // The bar's 2 matches the two files placed under temp/VelraRix-Test.
        Assert.Equal(2, scene.Launcher.Progress_Bar.value);
        Assert.Matches("^Download : [0-9]+ / 2$", scene.Launcher.Kb.text);
        Assert.False(SaveSystem.LoadPlayer().New_Launcher);
        Assert.True(Started("restarted") && Engine.Quit);

        // A second start after the install removes the temp folder and shows the new version.
        scene = Scene.Load("Launcher.Temp_Path=temp");

        Assert.False(Directory.Exists("temp"));
        Assert.Equal("0.0.2", scene.Launcher.Launcher_Version.text);
    }

    [Fact]
    public void EachLinkOpensItsOwnUrl()
    {
        Scene scene = Scene.Load();
        // Each pair is a click method and the field holding its URL; Input runs no frames, so the
        // last printed line is this click's OpenURL.
        foreach ((string method, string field) in new[] { ("WebSite", "Web_Site"), ("News1", "News_1"), ("News2", "News_2"), ("Facebook", "Social_1"), ("Discord", "Social_2"), ("Youtube", "Social_3"), ("Extra1", "Extra_1") })
        {
            scene.Input("Launcher." + field + "=link-" + field);
            scene.Input("Launcher." + method);

            Assert.EndsWith("OpenURL link-" + field + Environment.NewLine, _output.ToString());
        }
    }

    [Fact]
    public void DeleteDataRemovesTheSaveAndQuits()
    {
        Play(Scene.Load(), Register + "|Launcher.DeleteData");

        Assert.False(File.Exists(Folder + "player.rzz"));
        Assert.True(Engine.Quit);
        Assert.True(Scene.Load().Launcher.Registrer.activeSelf);
    }

    [Fact]
    public void OfflineShowsTheNoticeAndStopsPlayerAndLauncher()
    {
        Scene scene = Scene.Load();
        Application.internetReachability = NetworkReachability.NotReachable;
        // Ten frames offline.
        Engine.Run(0.2f);

        Assert.True(scene.Controls.Mex_Connection.activeSelf);
        Assert.False(scene.Player.enabled || scene.Launcher.enabled);

        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // After 0.05 s online the notice is hidden but the launcher is still disabled; both
        // behaviours are enabled only after a further 0.1 s.
        Engine.Run(0.05f);

        Assert.False(scene.Controls.Mex_Connection.activeSelf || scene.Launcher.enabled);

        Engine.Run(0.1f);

        Assert.True(scene.Player.enabled && scene.Launcher.enabled);
    }

    [Fact]
    public void DownloadGameUnpacksItAndShowsPlayAndDelete()
    {
        // A missing URL first, to check that a failed download gives back the download button.
        Scene scene = Play(Scene.Load("SpiritSanctuary.Download_Url=" + _url + "missing"), "SpiritSanctuary.Download");

        Assert.False(scene.Game.Play_Button.activeSelf || scene.Game.Delete_Button.activeSelf);
        Assert.True(scene.Game.Download_Button.enabled);
        Assert.Equal("Download Failed.", scene.Game.Progress_Text.text);

        Play(scene, "SpiritSanctuary.Download_Url=" + Serve("game.zip", Zip(("SpiritSanctuary/Spirit Sanctuary.exe", ""), ("ApplyPatch.bat", ""))) + "|SpiritSanctuary.Download");

        Assert.False(scene.Game.Download_Button.enabled);
        Assert.Equal(2, Directory.GetFileSystemEntries(Folder).Length);
        Assert.Equal((1f, "Download Complete."), (scene.Game.Progress_Bar.value, scene.Game.Progress_Text.text));
        Assert.True(scene.Game.Play_Button.activeSelf && scene.Game.Delete_Button.activeSelf && !scene.Game.Manual_Button.activeSelf);
    }

    [Fact]
    public void PlayStartsTheGame()
    {
        Directory.CreateDirectory(Folder + "SpiritSanctuary");
        Script(Folder + "SpiritSanctuary/Spirit Sanctuary.exe", "played");
        Scene.Load().Enter("SpiritSanctuary.StartGame");

        Assert.True(Started("played"));
    }

    [Fact]
    public void DeleteGameRemovesItAndGivesBackTheDownloadButton()
    {
        Directory.CreateDirectory(Folder + "SpiritSanctuary");
        Scene scene = Scene.Load();
        // The download button is hidden and disabled so the test can see DeleteGame bring it back.
        scene.Game.Download_Button.gameObject.SetActive(false);
        scene.Game.Download_Button.enabled = false;
        scene.Input("SpiritSanctuary.DeleteGame");
        Engine.Run(0.5f);

        Assert.False(Directory.Exists(Folder + "SpiritSanctuary"));
        // Halfway through, the folder is gone and the bar is still moving; by 1.5 s it is back at
        // 0.
        Assert.InRange(scene.Game.Progress_Bar.value, 0.1f, 0.9f);

        Engine.Run(1);

        Assert.True(scene.Game.Download_Button.gameObject.activeSelf && scene.Game.Download_Button.enabled);
        Assert.Equal((0f, "Current Version : "), (scene.Game.Progress_Bar.value, scene.Game.Progress_Text.text));
    }

    [Fact]
    public void ManualDownloadOpensTheGameUrlAndQuits()
    {
        // Input runs no frames, so the URL is opened and Quit is set directly by the click.
        Scene.Load("SpiritSanctuary.Download_Url=manual").Input("SpiritSanctuary.ManualDownload");

        Assert.EndsWith("OpenURL manual" + Environment.NewLine, _output.ToString());
        Assert.True(Engine.Quit);
    }
}
