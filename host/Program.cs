// The start: plays Unity's part, loading the scenes and running frames while it takes typed commands.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    static CyvaFenServer _server;

    public static int Main(string[] args)
    {
        // The "--log" flag may appear anywhere in the arguments. It only decides which lines the
        // output filter below lets through.
        bool log = Array.IndexOf(args, "--log") >= 0;
        // The bound i + 1 < args.Length makes sure a value follows "--seed", so a trailing
        // "--seed" is ignored. If "--seed" is given more than once, the last one wins. A value
        // that is not an integer makes int.Parse throw before the server starts.
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--seed")
            {
                UnityEngine.Random.InitState(int.Parse(args[i + 1]));
            }
        }
        // the game's own log (SFDebug's coloured lines) only with --log; what the stand-ins print always
        Engine.Output = line =>
        {
            // Lines beginning "<color=" are dropped unless --log was given. Null lines are printed
            // too, as empty lines.
            if (log || line == null || !line.StartsWith("<color="))
            {
                Console.WriteLine(line);
            }
        };
        // Start picks a free port and only then sets Url, so Url must not be read before Start
        // runs.
        _server = new CyvaFenServer();
        _server.Start();
        Scenes.ServerUrl = _server.Url;
        Scenes.Register();
        Engine.LoadScene(0);
        Show();
        string line;
        // The loop ends in three ways: the game asks to quit, stdin reaches end of input, or the
        // user types "quit".
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // Runs of spaces count as one separator, so "wait   2" still gives two words.
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + line.Trim());
            if (w[0] == "quit")
            {
                break;
            }
            if (!Command(w))
            {
                Console.WriteLine("commands: wait S, hold KEY S, press KEY, click NAME, drag NAME DY, install PKG, open PKG, credit N, quit");
                continue;
            }
            // Once the game has asked to quit, no final screen is printed.
            if (!Engine.QuitRequested)
            {
                Show();
            }
        }
        if (Engine.QuitRequested)
        {
            Console.WriteLine("The game called Application.Quit(): the host ends.");
        }
        _server.Stop();
        return 0;
    }

    static bool Command(string[] w)
    {
        try
        {
            // The case key joins the command word and the word count. For example, "hold Space 2"
            // becomes "hold3". A command with the wrong number of arguments matches no case,
            // returns false and prints the usage line.
            switch (w[0] + w.Length)
            {
                case "wait2":
                    Engine.Run(Number(w[1]));
                    return true;
                case "hold3":
                    // The key name is matched case-insensitively, so "space" gives KeyCode.Space.
                    // Both the key and the seconds are parsed before SetKey, so a bad number can
                    // never leave a key held down.
                    KeyCode key = Enum.Parse<KeyCode>(w[1], true);
                    float seconds = Number(w[2]);
                    Engine.SetKey(key, true);
                    Engine.Run(seconds);
                    Engine.SetKey(key, false);
                    return true;
                case "press2":
                    Engine.Press(Enum.Parse<KeyCode>(w[1], true));
                    return true;
                case "click2":
                    Report(Engine.Click(w[1]), w[1]);
                    return true;
                case "drag3":
                    Report(Engine.Drag(w[1], Number(w[2])), w[1]);
                    return true;
                case "install2":
                    Phone.Install(w[1]);
                    return true;
                case "open2":
                    Phone.Open(w[1]);
                    return true;
                case "credit2":
                    // the offer network credits this device, as it would once the offer's app is used
                    _server.AddCredits(SystemInfo.deviceUniqueIdentifier, int.Parse(w[1]));
                    return true;
            }
        }
        catch (ArgumentException)
        {
        }
        catch (FormatException)
        {
        }
        catch (OverflowException)
        {
        }
        return false;
    }

    static float Number(string s)
    {
        // The invariant culture makes "0.5" parse the same on every system locale.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static void Report(bool done, string name)
    {
        if (!done)
        {
            Console.WriteLine("(nothing visible named " + name + " takes the pointer)");
        }
    }

    static void Show()
    {
        foreach (string line in UIScreen.Describe())
        {
            Console.WriteLine(line);
        }
        // what the player sees of the round besides the texts: the turtle, its stamina bar and the fish biting it
        Transform turtle = scr_player.pref_player;
        // A missing turtle, or one that is inactive in the hierarchy, prints no turtle line.
        if (turtle && turtle.gameObject.activeInHierarchy)
        {
            // The "0.0" format rounds to one decimal, so x 3.14159 prints 3.1. Negative lives are
            // clamped to 0.
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Turtle: x {0:0.0}, y {1:0.0}, stamina {2:0}, lives {3}",
                turtle.position.x, turtle.position.y, @global.stamina, Math.Max(@global.lives, 0)));
        }
    }
}
