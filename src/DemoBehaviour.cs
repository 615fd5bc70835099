/*
 * Holds inspector-editable lists of strings and 2D points, with no behaviour of its own.
 */
using Ixnonia;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DG.Tweening.Core.Easing;

public class DemoBehaviour : MonoBehaviour
{
  public List<string> wishlist = new List<string>();
  public List<Vector2> points = new List<Vector2>();
}
