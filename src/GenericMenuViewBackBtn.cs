/*
 * Makes Escape trigger this button's menu click, without playing its sound.
 */
using Ixnonia;
using UnityEngine;

public class GenericMenuViewBackBtn : GenericMenuViewBtn
{
  public override void Update()
  {
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      clicked();
    }
  }

  [ContextMenu("Debug")]
  void d_debug()
  {
  }
}
