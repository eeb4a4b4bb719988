// Stand-in for Unity's SceneManager: builds the scenes that the host program registered.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement;

public struct Scene
{
    public string name { get; internal set; }
    /// <summary>
    /// Returns every tracked root, DontDestroyOnLoad ones included, for any Scene value; Unity
    /// returns only that scene's roots.
    /// </summary>
    public GameObject[] GetRootGameObjects() => SceneManager.roots.ToArray();
}

public enum LoadSceneMode { Single }

public static class SceneManager
{
    public static readonly Dictionary<string, Action> scenes = new();
    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
    internal static readonly List<GameObject> roots = new();
    static Scene active;
    static string pending;
    static AsyncOperation operation;

    public static Scene GetActiveScene() => active;

    public static AsyncOperation LoadSceneAsync(string sceneName)
    {
        pending = sceneName;
        return operation = new AsyncOperation();
    }

    // At the next frame: unload all but DontDestroyOnLoad, build, then Awake and OnEnable.
    internal static void LoadPending()
    {
        if (pending == null) return;
        foreach (var g in roots.Where(g => !g.kept).ToArray()) g.Kill();
        int first = roots.Count;
        scenes[pending]();
        foreach (var g in roots.Skip(first).ToArray()) g.Activate();
        active = new Scene { name = pending };
        pending = null;
        sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        operation.isDone = true;
    }
}
