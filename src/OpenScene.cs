/*
 * Loads scenes by name or build index, or quits the application.
 */
using UnityEngine;

public class OpenScene : MonoBehaviour {

    public void Open(string scene)
    {
        Application.LoadLevel(scene);
    }

    public void Open(int scene)
    {
        Application.LoadLevel(scene);
    }

    public void Quit()
    {
        Application.Quit();
    }
}
