// The scene host: builds the launcher's scene with the real scripts, wires it, turns typed lines into
// clicks and text, runs the frames and prints what is shown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
    private static readonly string[] _hidden = { "Login", "Registrer", "Mex_Error_Account", "New_Version", "Account_Image", "Button_Games", "Loading", "Mex_Connection", "Image_Toogle" };

    public readonly Player Player;
    public readonly Launcher Launcher;
    public readonly Controls Controls;
    public readonly SpiritSanctuary Game;
    private readonly List<GameObject> _objects = new List<GameObject>();

    private Scene()
    {
        Engine.NewScene();
        // Made before any frame runs; on a system without drive letters this path has no leading
        // slash, so it lands under the working folder.
        Directory.CreateDirectory("C:/Users/Public/VelraRix");
        Player = (Player)Make("Player", typeof(Player));
        Launcher = (Launcher)Make("Launcher", typeof(Launcher));
        Controls = (Controls)Make("Controls", typeof(Controls));
        Game = (SpiritSanctuary)Make("SpiritSanctuary", typeof(SpiritSanctuary));
        // Wired before the null fields are filled, because the filling loop skips any field that
        // already holds a value; without this each Target would get a fresh, unrelated object.
        Player.Target = Launcher.gameObject;
        Launcher.Target = Player.gameObject;
        Controls.Player_Target = Player.gameObject;
        Controls.Launcher_Target = Launcher.gameObject;
        foreach (MonoBehaviour behaviour in Behaviours)
        {
            // Only public instance fields are visited, and only those still null. String fields
            // were set to "" by AddComponent and value-type fields are never null, so neither gets
            // an object.
            foreach (FieldInfo field in behaviour.GetType().GetFields().Where(f => f.GetValue(behaviour) == null))
            {
                field.SetValue(behaviour, Make(field.Name, field.FieldType));
            }
        }
        // Account_Birthday is a GameObject field, so Make gave it a bare object; the Text is added
        // so the birthday has somewhere to be shown.
        Launcher.Account_Birthday.AddComponent(typeof(Text));
    }

    /// <summary>
    /// A new array on each call; Input finds its target by type name among exactly these four
    /// behaviours.
    /// </summary>
    private IEnumerable<MonoBehaviour> Behaviours => new MonoBehaviour[] { Player, Launcher, Controls, Game };

    // An object named after the field, holding the component the field takes; a GameObject field gets the object.
    private object Make(string name, Type type)
    {
        if (type == typeof(GameObject[]))
        {
            // An array field gets two objects that share the field's name, so both start hidden
            // when that name is in _hidden, as Image_Toogle does.
            return new[] { (GameObject)Make(name, typeof(GameObject)), (GameObject)Make(name, typeof(GameObject)) };
        }
        GameObject made = new GameObject(name);
        made.SetActive(!_hidden.Contains(name));
        _objects.Add(made);
        // A Transform field gets the object's own transform rather than a second one; any other
        // type is added as a component, so a Text field named Kb yields an object "Kb" holding
        // that Text.
        return type == typeof(GameObject) ? made : type == typeof(Transform) ? made.transform : made.AddComponent(type);
    }

    // "Component.Field=value" types into that Text or sets that string field; "Component.Method" clicks it.
    public void Input(string line)
    {
        string[] parts = line.Split('=', 2);
        string[] path = parts[0].Trim().Split('.');
        // An unknown component name throws here. A method name has no field, so a line with '='
        // and a method name fails at GetValue below.
        MonoBehaviour target = Behaviours.First(b => b.GetType().Name == path[0]);
        FieldInfo field = target.GetType().GetField(path[1]);
        if (parts.Length == 1)
        {
            // A method that takes parameters throws a TargetParameterCountException; Main prints
            // the exception instead of stopping.
            target.GetType().GetMethod(path[1]).Invoke(target, null);
        }
        else if (field.GetValue(target) is Text text)
        {
            text.text = parts[1];
        }
        else
        {
            // Reached for any field that does not hold a Text; a value that is not a string makes
            // SetValue throw an ArgumentException.
            field.SetValue(target, parts[1]);
        }
    }

    public void Enter(string line)
    {
        Input(line);
        // Two seconds at the 0.02 s frame step is 100 frames.
        Engine.Run(2);
    }

    public void Print()
    {
        // Objects are listed in creation order and hidden ones are left out. A Text is preferred
        // over a Slider, and a slider prints as "Progress_Bar: 1 / 2".
        foreach (GameObject shown in _objects.Where(o => o.activeSelf))
        {
            Text text = shown.GetComponent<Text>();
            Slider bar = shown.GetComponent<Slider>();
            Console.WriteLine(shown.name + (text != null ? ": " + text.text : bar != null ? ": " + bar.value + " / " + bar.maxValue : ""));
        }
        Console.WriteLine("--");
    }

    // The settings are set as the scene holds them, before its first frames run.
    public static Scene Load(params string[] settings)
    {
        // The settings are applied after the objects exist but before any frame, so the scripts'
        // Start already sees them.
        Scene scene = new Scene();
        foreach (string setting in settings)
        {
            scene.Input(setting);
        }
        Engine.Run(2);
        return scene;
    }

    public static void Main(string[] args)
    {
        Scene scene = Load(args);
        scene.Print();
        foreach (string line in Lines())
        {
            try
            {
                scene.Enter(line);
            }
            catch (Exception e)
            {
                // Invoke wraps a script's exception in a TargetInvocationException, so the inner
                // message is the one printed.
                Console.WriteLine(line + ": " + (e.InnerException ?? e).Message);
            }
            scene.Print();
            // Reading stops once a script has asked to quit, even if more lines are waiting.
            if (Engine.Quit)
            {
                break;
            }
        }
    }

    private static IEnumerable<string> Lines()
    {
        for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
        {
            yield return line;
        }
    }
}
