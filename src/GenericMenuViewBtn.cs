/*
 * A menu button that plays a sound and forwards its click to the menu controller reached through
 * its parent component. On click it plays its own sound name, or else the generic sound, and then
 * calls clicked. Start looks up the owning component in the parents if none is assigned. clicked
 * acts only when the button's view is current and its component is showing. While the controller
 * tweens, the click is buffered; otherwise the controller receives Clicked or ClickedArg and the
 * callback runs.
 */
using Ixnonia;
using System.Collections.Generic;
using System;
using UnityEngine;

public class GenericMenuViewBtn : MonoBehaviour
{
  public Action<string> OnSFX;
  public Action OnGenericSFX;
  public GenericMenuViewController menuViewController;
  /// <summary>
  /// Reads the controller through comp_belong, not the serialized menuViewController field that
  /// InitAfterInstantiate sets.
  /// </summary>
  public GenericMenuViewController menuViewController_runtime { get { return comp_belong != null ? comp_belong.menuViewController : null; } }
  public string menuViewBtnType;
  public string belongMenuView;
  public object menuViewBtnArg;
  public bool b_dontBuffer;
  public GenericMenuViewComponent comp_belong;

  public bool b_dontPlayGenericSfx;
  public string s_sfx;

  public Action a_callback;
  public bool b_findOtherControllerWhenDisabled = true;

  public void addListeners()
  {
  }

  public void removeListeners()
  {
  }

  void OnClick()
  {
    // play SFX
    if (!string.IsNullOrEmpty(s_sfx))
    {
      OnSFX?.Invoke(s_sfx);
      AudioSet.playSFX(s_sfx);
    }
    else if (!b_dontPlayGenericSfx)
    {
      OnGenericSFX?.Invoke(); ;
      AudioSet.playGenericSFX();
    }
    clicked();
  }

  void Awake()
  {
  }

  void Start()
  {
    if(comp_belong == null)
    {
      comp_belong = NGUITools.FindInParents<GenericMenuViewComponent>(gameObject);
      if (comp_belong == null)
      {
        Debug.LogError("cannot find parent comp " + menuViewBtnType);
      }
    }
    addListeners();
  }

  void OnDestroy()
  {
    removeListeners();
  }

  public virtual void Update()
  {
  }

  protected void clicked()
  {
    if (menuViewController_runtime == null) { return; }
    // An empty belongMenuView accepts clicks in any view.
    if ((string.IsNullOrEmpty(belongMenuView) || menuViewController_runtime.currentGameView == belongMenuView))
    {
      List<string> __l = menuViewController_runtime.getExistingShowingComponentsOfCurrentView();
      if (comp_belong != null && __l.Contains(comp_belong.menuViewComponentType))
      {
        // During a menu tween the click is buffered with its callback rather than dropped,
        // unless b_dontBuffer is set.
        if (menuViewController_runtime.IsTweening)
        {
          if (comp_belong != null && !b_dontBuffer)
            menuViewController_runtime.BufferClick(comp_belong.menuViewComponentType, menuViewBtnType, menuViewBtnArg, a_callback);
        }
        else
        {
          // A null argument selects Clicked, and any other value selects ClickedArg.
          if (menuViewBtnArg == null)
          {
            menuViewController_runtime.Clicked(menuViewBtnType);
          }
          else
          {
            menuViewController_runtime.ClickedArg(menuViewBtnType, menuViewBtnArg);
          }
          // Runs only for a direct click; a buffered click passes a_callback to BufferClick
          // instead.
          a_callback?.Invoke();
        }
      }
    }
  }

  public void InitAfterInstantiate(GenericMenuViewController _controller, string _menuViewBtnType, object _menuViewBtnArg)
  {
    menuViewController = _controller;
    menuViewBtnType = _menuViewBtnType;
    menuViewBtnArg = _menuViewBtnArg;
  }

  public void SetCallback(Action _a_callback)
  {
    a_callback = _a_callback;
  }

  [ContextMenu("Debug")]
  void d_debug()
  {
  }
}
