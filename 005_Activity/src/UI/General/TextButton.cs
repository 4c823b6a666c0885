/*
 * A Button subclass with no added behaviour, usable as its own component type.
 */
using UnityEngine.UI;

namespace UI.General
{
    public class TextButton : Button
    {
    }
}
