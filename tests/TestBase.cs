using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty world with its own PlayerPrefs file, and builds the few objects it needs.
public abstract class TestBase : IDisposable
{
    private readonly string prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");

    protected TestBase()
    {
        Host.Reset();
        Host.PlayerPrefsFile = prefs;
        GameBuilder.RegisterScenes();
        QuickGameManager.initFromStatic = false;
        QuickGameManager.currentLevelID = null;
    }

    public void Dispose()
    {
        Host.Reset();
        File.Delete(prefs);
    }

    // The character's "Optimization" setting of complex colliders, as a scene sets it before Awake.
    protected static void ComplexColliders(CharacterControl cc)
    {
        typeof(CharacterControl).GetField("collidersEnabled", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cc, true);
    }

    // A tap at a world point, as the player's finger would make it on the main camera.
    protected static void Tap(Vector3 world)
    {
        Host.mousePosition = Camera.main.WorldToScreenPoint(world);
        Host.MouseDown();
        Host.Frame();
        Host.MouseUp();
        Host.Frame();
    }
}
