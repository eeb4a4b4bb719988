/*
 * A persistent singleton whose first child is the loading overlay; scenes load asynchronously with
 * that overlay shown until loading completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingScreen : MonoBehaviour
{
    static LoadingScreen Instance;

    void Awake()
    {
        if (!Instance) Instance = this;
        else Destroy(gameObject);
        DontDestroyOnLoad(gameObject);

        Hide();
    }

    public static void LoadScene(string sceneName)
    {
        Instance.StartCoroutine(IELoadScene(sceneName));
    }

    /// <summary>
    /// Static, but it relies on Instance for Show and Hide; the caller's coroutine drives it,
    /// yielding one frame at a time until the load is done.
    /// </summary>
    public static IEnumerator IELoadScene(string sceneName)
    {
        Show();

        var operation = SceneManager.LoadSceneAsync(sceneName);
        while (!operation.isDone)
        {
            yield return null;
        }

        Hide();
    }

    public static void Show()
    {
        Instance.transform.GetChild(0).gameObject.SetActive(true);
    }

    public static void Hide()
    {
        Instance.transform.GetChild(0).gameObject.SetActive(false);
    }
}
