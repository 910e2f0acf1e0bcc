// Stand-in for Abu (tutorial highlight): only the members the project calls. Plain: nothing drawn.
using UnityEngine;

namespace Abu
{
    /// <summary>Added to a UI object to highlight it during a tutorial step, destroyed to end it.</summary>
    public class TutorialHighlight : MonoBehaviour
    {
    }

    /// <summary>The darkened backdrop around highlighted objects; the project shows and hides its GameObject.</summary>
    public class TutorialFadeImage : MonoBehaviour
    {
    }
}
