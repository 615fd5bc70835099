/*
 * Shows each received pass as a marker flying from its source board to its destination board.
 * _OnReceivePassStone finds world positions on the local tile view or a ghost view by player ID
 * and takes the next PassView from a fixed pool in turn. It picks a bomb or stone sprite and
 * schedules a DOTween sequence that shows, plays and hides the view. Running sequences are kept in
 * l_seq and tagged "pass" so Reset can kill them and hide the pool.
 */
using System.Collections.Generic;

using DG.Tweening;

using GC;


using UnityEngine;

public class PassViewController : MonoBehaviour
{
    /// <summary>
    /// Sequences still running; each removes itself in its final callback, so Reset only sees
    /// unfinished ones.
    /// </summary>
    private List<Sequence> l_seq = new();
    public List<PassView> l_pool;
    public int i_pool_index;
    public Sprite spr_b;
    public Sprite spr_s;

    public GameController m_gc => GameController.Instance;

    public void Reset()
    {
        // Only live sequences tagged "pass" are killed, and the list is cleared in any case. A
        // killed sequence skips its own hide callback, which is why the loop below hides every
        // pooled view.
        for (var a = 0; a < l_seq.Count; a++)
        {
            if (l_seq[a] != null)
            {
                if (l_seq[a].IsActive() && l_seq[a].id == "pass")
                {
                    l_seq[a].Kill();
                }
            }
        }
        
        l_seq.Clear();

        for (var a = 0; a < l_pool.Count; a++)
        {
            l_pool[a].gameObject.SetActive(false);
        }
    }

    public void addListeners()
    {
        GC_Survival.OnReceivePass += _OnReceivePassStone;
    }

    public void removeListeners()
    {
        GC_Survival.OnReceivePass -= _OnReceivePassStone;
    }

    public void _OnReceivePassStone(PassState _pass)
    {
        var _from = Vector3.zero;
        var _to = Vector3.zero;
        var _from_scale = Vector3.one;
        var _to_scale = Vector3.one;
        
        // The local board is drawn at full scale and ghost boards at 0.38, so the marker starts
        // and ends at the scale of the board it sits on.
        if (_pass.s_from == m_gc.gc_multiplayer.s_selfID)
        {
            if (_pass.b_hole)
            {
                _from = ViewController.Instance.tileView_self.holeView.trans_center.position;
                ViewController.Instance.tileView_self.holeView.Play();
            }
            else
            {
                _from = ViewController.Instance.tileView_self.trans_tile(_pass.x_from, _pass.y_from).position;
            }

            _from_scale = Vector3.one;
        }
        else
        {
            // A pass from a player with no ghost view is dropped and nothing is shown.
            if (!ViewController.Instance.d_tileView_ghost.ContainsKey(_pass.s_from))
            {
                return;
            }

            if (_pass.b_hole)
            {
                _from = ViewController.Instance.d_tileView_ghost[_pass.s_from].holeView.trans_center.position;
                ViewController.Instance.d_tileView_ghost[_pass.s_from].holeView.Play();
            }
            else
            {
                if (ViewController.Instance.d_tileView_ghost.TryGetValue(_pass.s_from, out var view))
                {
                    _from = view.trans_tile(_pass.x_from, _pass.y_from).position;
                }
            }

            _from_scale = new Vector3(0.38f, 0.38f, 0.38f);
        }

        if (_pass.s_to == m_gc.gc_multiplayer.s_selfID)
        {
            _to = ViewController.Instance.tileView_self.trans_tile(_pass.x_to, _pass.y_to).position;
            _to_scale = Vector3.one;
        }
        else
        {
            if (!ViewController.Instance.d_tileView_ghost.ContainsKey(_pass.s_to))
            {
                return;
            }

            _to = ViewController.Instance.d_tileView_ghost[_pass.s_to].trans_tile(_pass.x_to, _pass.y_to).position;
            _to_scale = new Vector3(0.38f, 0.38f, 0.38f);
        }

        var i = i_pool_index;
        var _view = l_pool[i];
        // Remaining flight time, floored at 0.1s. With a pass duration of 1.5 and a timer of 0.4,
        // f is 1.1; with a timer of 1.6, f becomes 0.1.
        var f = Mathf.Max(0.1f, DebugSettings.Instance.f_surv_pass_duration - _pass.timer);

        // Round-robin: with 4 pooled views, index 3 wraps to 0.
        i_pool_index = (i_pool_index + 1) % l_pool.Count;

        // An s_bID other than -1 selects a bomb sprite, and the bar shows only for bombs that are
        // not new. Stones use the sprite for their owner and hide the bar.
        if (_pass.s_bID != -1)
        {
            _view.spr_b.sprite2D = ResourceController.Instance.GetBombSprite(ThemeController.Instance.s_theme, _pass.s_bID);
            _view.go_bar.SetActive(!_pass.b_new);
        }
        else
        {
            _view.spr_b.sprite2D = ResourceController.Instance.GetStoneSprite(ThemeController.Instance.s_theme, _pass.belong);
            _view.go_bar.SetActive(false);
        }

        _view.spr_b.MakePixelPerfect();

        var _seq = DOTween.Sequence();

        _seq.SetId("pass");
        l_seq.Add(_seq);

        if (_pass.s_bID != -1)
        {
            // New bombs wait 0.5s before appearing and fly 0.5s less. With duration 1.5 and timer
            // 0.2, f is 1.3: the view shows at 0.5s, flies for 0.8s and hides at 1.3s.
            if (_pass.b_new)
            {
                _seq.AppendInterval(0.5f)
                    .AppendCallback(()=> {
                                        _view.gameObject.SetActive(true);
                                        _view.Play(DebugSettings.Instance.f_surv_pass_duration - 0.5f - _pass.timer, _from, _to, _from_scale, _to_scale);
                                    })
                    .AppendInterval(f - 0.5f)
                    .AppendCallback(() => {
                                        _view.gameObject.SetActive(false);
                                        l_seq.Remove(_seq);
                                    });
            }
            else
            {
                _seq.AppendCallback(()=> {
                                        _view.gameObject.SetActive(true);
                                        _view.Play(DebugSettings.Instance.f_surv_pass_duration - _pass.timer, _from, _to, _from_scale, _to_scale);
                                    })
                    .AppendInterval(f)
                    .AppendCallback(() => {
                                        _view.gameObject.SetActive(false);
                                        l_seq.Remove(_seq);
                                    });
                // InsertCallback puts the bar hide at 0.1s into the sequence, alongside the
                // appended steps rather than after them.
                _seq.InsertCallback(0.1f, () =>
                {
                    _view.go_bar.SetActive(false);
                });
            }
        }
        else
        {
            _seq.AppendCallback(()=> {
                                    _view.gameObject.SetActive(true);
                                    _view.Play(DebugSettings.Instance.f_surv_pass_duration - _pass.timer, _from, _to, _from_scale, _to_scale);
                                })
                .AppendInterval(f)
                .AppendCallback(() => {
                                    _view.gameObject.SetActive(false);
                                    l_seq.Remove(_seq);
                                });
        }
    }

    private void Awake()
    {
    }

    private void Start()
    {
    }

    private void OnEnable()
    {
        addListeners();
    }

    private void OnDisable()
    {
        removeListeners();
    }

    private void OnDestroy()
    {        
    }

    private void Update()
    {
    }

    [ContextMenu("Debug")]
    private void d_debug()
    {
    }
}
