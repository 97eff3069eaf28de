/*
 * Stand-in for the game's Chat and TextInput: the host's part says whether the chat has focus and
 * whether a text input is shown.
 */
public class Chat
{
    /// <summary>Null until the host's part sets one, as before the game has made its chat.</summary>
    public static Chat instance;

    public bool Focused { get; set; }

    public bool HasFocus()
    {
        return Focused;
    }
}

public static class TextInput
{
    public static bool Visible { get; set; }

    public static bool IsVisible()
    {
        return Visible;
    }
}
