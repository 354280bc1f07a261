// The harness: each test starts this assembly again as a game process of its own (MonoGame sets
// up OpenAL once a process), with the test's name. Main creates Game1 as Program does, attaches a
// virtual SDL game controller, runs the test's body on a thread of its own and calls Run().
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using InThePit_XNA;
using Microsoft.Xna.Framework.Audio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class pit
{
    //Pad buttons and axes, as SDL numbers them for a game controller.
    public const int A = 0, Y = 3, BACK = 4, START = 6, LEFT_STICK = 7, RIGHT_STICK = 8,
        LEFT_SHOULDER = 9, RIGHT_SHOULDER = 10, LEFT_X = 0, LEFT_Y = 1;

    static bool in_game;
    static volatile bool ended;
    public static Game1 game;
    static IntPtr sdl;
    static List<IntPtr> pads = new List<IntPtr>();
    static List<(string name, Cue cue)> heard = new List<(string, Cue)>();
    static int next;
    /// <summary>
    /// Every rumble the game sent to a pad that changed it, left and right motor from 0 to 65535.
    /// </summary>
    public static List<(int low, int high)> rumbles = new List<(int, int)>();

    public static main_class m { get { return (main_class)get_field(game, "game"); } }

    public static object get_field(object o, string name)
    {
        return o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    public static void set_field(object o, string name, object value)
    {
        o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
    }

    public static object call(object o, string name, params object[] args)
    {
        return o.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
    }

    static int Main(string[] args)
    {
        in_game = true;
        game = new Game1();
        sdl = (IntPtr)typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
        attach_pad();
        bool passed = false;
        Thread body = new Thread(() =>
        {
            try
            {
                Type t = Type.GetType(args[0]);
                t.GetMethod(args[1]).Invoke(Activator.CreateInstance(t), null);
                passed = true;
            }
            catch (Exception x) { Console.WriteLine("FAIL " + (x.InnerException ?? x)); }
            game.Exit();
        });
        body.IsBackground = true;
        body.Start();
        Thread watcher = new Thread(watch_cues);
        watcher.IsBackground = true;
        watcher.Start();
        game.Run();
        ended = true;
        Console.WriteLine("program ended");
        body.Join(60000);
        // Leaves at once: OpenAL's clean-up at exit fails while the game's own thread still plays.
        Console.Out.Flush();
        _exit(passed ? 0 : 1);
        return 1;
    }

    [DllImport("libc")]
    static extern void _exit(int status);

    /// <summary>
    /// In the test host, runs the calling test in a game process and returns true; in the game
    /// process, returns false so that the test's body runs there.
    /// </summary>
    protected bool spawn([CallerMemberName] string name = null)
    {
        if (in_game) return false;
        var info = new ProcessStartInfo("dotnet", "\"" + typeof(pit).Assembly.Location + "\" " + GetType().FullName + " " + name);
        info.RedirectStandardOutput = info.RedirectStandardError = true;
        Process p = Process.Start(info);
        var output = p.StandardOutput.ReadToEndAsync();
        var errors = p.StandardError.ReadToEndAsync();
        bool exited = p.WaitForExit(300000);
        if (!exited) p.Kill(true);
        p.WaitForExit();
        Assert.True(exited && p.ExitCode == 0, name + (exited ? "" : " timed out") + "\n" + output.Result + errors.Result);
        return true;
    }

    //Every cue the engine starts, in order, as its ActiveCues list shows them.
    static void watch_cues()
    {
        AudioEngine engine;
        while ((engine = (AudioEngine)get_field(game, "audioEngine")) == null) Thread.Sleep(2);
        var active = (List<Cue>)get_field(engine, "ActiveCues");
        object guard = get_field(engine, "UpdateLock");
        var before = new HashSet<Cue>();
        while (true)
        {
            List<Cue> now;
            lock (guard) now = new List<Cue>(active);
            foreach (Cue c in now)
            {
                if (before.Contains(c)) continue;
                lock (heard) heard.Add((c.Name, c));
                Console.WriteLine("cue " + c.Name);
            }
            before = new HashSet<Cue>(now);
            Thread.Sleep(2);
        }
    }

    /// <summary>
    /// Waits for the named cue to start after the last one waited for, and returns it.
    /// </summary>
    public static Cue hear(string name, int seconds = 30)
    {
        DateTime until = DateTime.Now.AddSeconds(seconds);
        while (true)
        {
            lock (heard)
                for (; next < heard.Count; next++)
                    if (heard[next].name == name) return heard[next++].cue;
            Assert.False(ended, "the program ended before " + name);
            Assert.True(DateTime.Now < until, "never heard " + name);
            Thread.Sleep(2);
        }
    }

    /// <summary>
    /// The names of the cues started since the last one waited for.
    /// </summary>
    public static List<string> heard_since()
    {
        var names = new List<string>();
        lock (heard) for (int i = next; i < heard.Count; i++) names.Add(heard[i].name);
        return names;
    }

    public static void skip_heard() { lock (heard) next = heard.Count; }

    public static void wait_for(Func<bool> done, string what, int seconds = 30)
    {
        DateTime until = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.Now < until, "timed out waiting for " + what);
            Thread.Sleep(2);
        }
    }

    /// <summary>
    /// Runs a step while the game's update is held, so that no tick runs during it.
    /// </summary>
    public static void between_ticks(Action step)
    {
        lock (get_field(get_field(game, "audioEngine"), "UpdateLock")) { Thread.Sleep(50); step(); }
    }

    public static void wait_end() { wait_for(() => ended, "the program to end"); }

    public static void attach_pad()
    {
        // SDL_VirtualJoystickDesc: version 1, type 1 (game controller), 6 axes, 15 buttons, then
        // zeros to the name and the callbacks.
        byte* d = stackalloc byte[24 + 8 * sizeof(IntPtr)];
        ushort* head = (ushort*)d;
        head[0] = 1; head[1] = 1; head[2] = 6; head[3] = 15;
        IntPtr* f = (IntPtr*)(d + 24);
        f[0] = Marshal.StringToHGlobalAnsi("pad");
        f[4] = (IntPtr)(delegate* unmanaged<IntPtr, ushort, ushort, int>)&rumble;
        f[5] = (IntPtr)(delegate* unmanaged<IntPtr, ushort, ushort, int>)&rumble_triggers;
        int index = ((delegate* unmanaged<byte*, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickAttachVirtualEx"))(d);
        pads.Add(((delegate* unmanaged<int, IntPtr>)NativeLibrary.GetExport(sdl, "SDL_JoystickOpen"))(index));
    }

    [UnmanagedCallersOnly]
    static int rumble(IntPtr data, ushort low, ushort high)
    {
        lock (rumbles) rumbles.Add((low, high));
        return 0;
    }

    // MonoGame counts a rumble as sent only when the triggers' rumble succeeds too.
    [UnmanagedCallersOnly]
    static int rumble_triggers(IntPtr data, ushort left, ushort right) { return 0; }

    public static (int low, int high) last_rumble() { lock (rumbles) return rumbles[rumbles.Count - 1]; }

    /// <summary>
    /// Hides or shows the game's window, which takes the focus from it or gives it back.
    /// </summary>
    public static void show_window(bool shown)
    {
        ((delegate* unmanaged<IntPtr, void>)NativeLibrary.GetExport(sdl, shown ? "SDL_ShowWindow" : "SDL_HideWindow"))(game.Window.Handle);
    }

    public static void detach_pad()
    {
        ((delegate* unmanaged<IntPtr, void>)NativeLibrary.GetExport(sdl, "SDL_JoystickClose"))(pads[0]);
        ((delegate* unmanaged<int, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickDetachVirtual"))(0);
        pads.RemoveAt(0);
    }

    public static void button(int b, bool down, int pad = 0)
    {
        ((delegate* unmanaged<IntPtr, int, byte, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualButton"))(pads[pad], b, (byte)(down ? 1 : 0));
    }

    /// <summary>
    /// Sets a stick axis from -1 to 1, as SDL reads it: forward on LEFT_Y is negative.
    /// </summary>
    public static void axis(int a, double value, int pad = 0)
    {
        ((delegate* unmanaged<IntPtr, int, short, int>)NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualAxis"))(pads[pad], a, (short)(value * 32767));
    }

    /// <summary>
    /// Waits for level n's sprites, after its start line.
    /// </summary>
    public static void enter_level(int n)
    {
        hear(n == 10 ? "level10_start" : "level" + n + "_start");
        wait_for(() => m.e[1] != last_enemy, "level " + n + "'s sprites");
        last_enemy = m.e[1];
    }
    static sprite_class last_enemy;

    /// <summary>
    /// Ends the current level as the game does, through each living sprite's own die().
    /// </summary>
    public static void kill_all()
    {
        foreach (sprite_class s in m.e) if (s.is_alive()) s.die();
    }

    /// <summary>
    /// Starts the levels from the main menu and wins each one before level n. Past level 4 the
    /// game is set to bought, as only a test may.
    /// </summary>
    public static void reach_level(int n)
    {
        if (n > 4) Microsoft.Xna.Framework.GamerServices.Guide.SimulateTrialMode = false;
        hear("main_menu");
        press(START);
        for (int k = 1; k < n; k++) { enter_level(k); kill_all(); }
        enter_level(n);
    }

    /// <summary>
    /// Repeats a step every few milliseconds until the line is heard.
    /// </summary>
    public static void follow(string line, Action step)
    {
        while (true)
        {
            lock (heard) if (heard.FindIndex(next, h => h.name == line) >= 0) break;
            Assert.False(ended, "the program ended before " + line);
            step();
            Thread.Sleep(5);
        }
        hear(line);
    }

    /// <summary>
    /// Steers the player with the stick toward e[0] and bites it, until each line is heard in turn.
    /// </summary>
    public static void chase(params string[] lines)
    {
        foreach (string line in lines) follow(line, () =>
        {
            sprite_class p = m.player, t = m.e[0];
            double turn = p.angle(p, t) - p.rot;
            if (turn > 1) turn -= 2;
            if (turn < -1) turn += 2;
            double near = p.distance(p, t);
            // The stick's dead zone drops values under about 0.24.
            axis(LEFT_X, Math.Abs(turn) < 0.003 ? 0 : Math.Sign(turn) * (0.3 + 0.7 * Math.Min(1, Math.Abs(turn) * 20)));
            axis(LEFT_Y, Math.Abs(turn) < 0.05 && near > 2 ? -0.6 : 0);
            button(A, near < 2.8);
        });
        axis(LEFT_X, 0);
        axis(LEFT_Y, 0);
        button(A, false);
    }

    public static void press(int b, int pad = 0)
    {
        button(b, true, pad);
        Thread.Sleep(100);
        button(b, false, pad);
    }
}
