/*
 * Unity component whose public methods hide its own GameObject or open any given URL.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoreGamesPanel : MonoBehaviour
{

    public void HidePanel()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// The string goes straight to Application.OpenURL, unchanged.
    /// </summary>
    public void OpenStoreLink(string s)
    {
        Application.OpenURL(s);
    }

    void Start()
    {        
    }

    void Update()
    {
    }
}
