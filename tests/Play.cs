// Drives a real Game1 frame by frame under Xvfb: holds keys down as a user does (through the list
// that MonoGame's Keyboard reads) and drags the mouse with xdotool.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    // Xvfb resets when its last client leaves, as it does between two games. A game that starts
    // during the reset finds no X server, and SDL then runs it on its offscreen driver, where no
    // mouse or window of the X server reaches it. One connection held for the whole run stops that.
    [ModuleInitializer]
    internal static void HoldTheXServer() => XOpenDisplay(null);

    [DllImport("libX11.so.6")]
    static extern IntPtr XOpenDisplay(string displayName);

    // Each game's platform hands Keyboard a list of its own.
    static List<Keys> HeldKeys =>
        (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    /// <summary>Holds the keys for some frames, then runs one frame with them released.</summary>
    public static void Hold(Game game, int frames, params Keys[] keys)
    {
        List<Keys> held = HeldKeys;
        held.AddRange(keys);
        try
        {
            for (int i = 0; i < frames; i++)
                game.RunOneFrame();
        }
        finally
        {
            foreach (Keys key in keys)
                held.Remove(key);
        }
        game.RunOneFrame();
    }

    /// <summary>Drags the mouse sideways with the right button down over one frame.</summary>
    public static void DragRight(Game game, int dx)
    {
        game.RunOneFrame(); // the camera puts the pointer back in the window's centre
        int x = Mouse.GetState().X;
        Xdotool("mousedown 3 mousemove_relative -- " + dx + " 0");
        try
        {
            WaitFor(game, () => Mouse.GetState().RightButton == ButtonState.Pressed && Mouse.GetState().X != x);
            game.RunOneFrame();
        }
        finally
        {
            Xdotool("mouseup 3");
            WaitFor(game, () => Mouse.GetState().RightButton == ButtonState.Released);
        }
    }

    /// <summary>Lets SDL read the X events, as Game.Run does before each frame, until the
    /// condition holds.</summary>
    static void WaitFor(Game game, Func<bool> condition)
    {
        object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        MethodInfo pumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
        for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 2000 && !condition();)
        {
            Thread.Sleep(10);
            pumpEvents.Invoke(platform, null);
        }
    }

    static void Xdotool(string arguments)
    {
        using Process process = Process.Start("xdotool", arguments);
        process.WaitForExit();
    }

    public static T Field<T>(object owner, string name)
    {
        for (var type = owner.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (field != null)
                return (T)field.GetValue(owner);
        }
        throw new MissingFieldException(name);
    }
}
