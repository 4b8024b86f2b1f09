using UnityEngine;
using UnityEngine.UI;

public class GUI : MonoBehaviour {

    // Labels on the three empty foundations and on the seven column places.
    public Text nominal1_txt;
    public Text nominal2_txt;
    public Text nominal3_txt;
    public Text table_nom1_txt;
    public Text table_nom2_txt;
    public Text table_nom3_txt;
    public Text table_nom4_txt;
    public Text table_nom5_txt;
    public Text table_nom6_txt;
    public Text table_nom7_txt;
    public Text move_steps_txt;
    public Text awailable_steps_txt;

    public GameObject main_menu_panel;
    public GameObject game_panel;
    public GameObject menu_panel;
    public GameObject win_panel;
    public GameObject app_name;
    public GameObject bg;

    [HideInInspector]
    public int awailable_steps;

    /// <summary>
    /// Shows the panel of the game's state and hides the others; in play it shows the moves made
    /// and the moves available.
    /// </summary>
    public void Redraw()
    {
        GameManager.GameState state = GameManager.Instance.state;
        main_menu_panel.SetActive(state == GameManager.GameState.MainMenu);
        game_panel.SetActive(state == GameManager.GameState.Game);
        menu_panel.SetActive(state == GameManager.GameState.ShowMenu);
        win_panel.SetActive(state == GameManager.GameState.Win);
        if (state == GameManager.GameState.Game)
        {
            move_steps_txt.text = "" + GameManager.Instance.move_steps;
            awailable_steps_txt.text = "" + awailable_steps;
        }
    }

    /// <summary>
    /// The opened menu is where the game shows its ad.
    /// </summary>
    public void OpenMenu()
    {
        GameManager.Instance.ChangeState(GameManager.GameState.ShowMenu);
        GameManager.Instance.ShowAd();
    }

    public void Exit()
    {
        Application.Quit();
    }
}
