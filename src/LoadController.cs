using UnityEngine;

public class LoadController : MonoBehaviour
{
    public int scn;
    /// <summary>
    /// Loads the scene at build index scn when this object starts.
    /// </summary>
    void Start () {
        Application.LoadLevel (scn);
    }

    // Update is called once per frame
    void Update () {
    }
}
