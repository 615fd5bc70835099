/*
 * Captures the screen to a PNG file from the component's context menu.
 */
using UnityEngine;

public class CapScreen : MonoBehaviour
{
    public CapScreen()
    {
    }

    [ContextMenu("Cap Screen")]
    public void capScreen()
    {
        Application.CaptureScreenshot("Screenshot" + Time.deltaTime.ToString()+".png");
    }

}
