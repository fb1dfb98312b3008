using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The UI objects of the scene, set in the scene.
/// </summary>
public class UIResources : MonoBehaviour
{
    public Texture[] BackgoundTextures;
    public GameObject QuastionBackground;
    /// <summary>One panel for each UIStateManager.UIStates value, in the enum's order.</summary>
    public GameObject[] ScreenPanels;
    public RawImage Background;
    public Text WaveNumberText;
    public Text ScoreText;
    public Text ComboText;

    private static UIResources _instance;
    public static UIResources instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = FindObjectOfType<UIResources>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else if (this != _instance)
        {
            Destroy(gameObject);
        }
    }
}
