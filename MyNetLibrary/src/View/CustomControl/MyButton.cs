using System.Windows.Controls;

namespace MyNetLibrary.View.CustomControl
{
    /// <summary>
    /// The program's button; it keeps every member of Button.
    /// </summary>
    public class MyButton : Button
    {
    }
}
