// Stand-in for Unity's UI module: only the members the game's scripts use.
namespace UnityEngine.UI;

public class Text : Behaviour
{
    public string text;
}

public class RawImage : Behaviour
{
    public Texture texture;
}
