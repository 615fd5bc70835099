/*
 * End-of-game screen that reads the score and new-highscore flag from GameController each time it
 * begins showing. It plays a sound on a new record and binds the home, retry and share buttons.
 */
using UnityEngine;

public class ResultComponent : GenericMenuViewComponent
{
    [Space(20f)]
    public UILabel lbl_score;
    public GameObject go_newRecord;

    [Space(20f)]
    public GenericMenuViewBtn btn_home;
    public GenericMenuViewBtn btn_retry;
    public GenericMenuViewBtn btn_share;

    int i_games;

    protected override void OnBeginShow ()
	{
        base.OnBeginShow();

		lbl_score.text = GameController.Instance.gc_score.score.ToString ();
        go_newRecord.SetActive(GameController.Instance.gc_score.b_newHighscore);

        if (GameController.Instance.gc_score.b_newHighscore)
        {   
            AudioSet.playSFX("newRecord");
        }

		btn_home.SetCallback (delegate () { UIController.Instance.Result_Home (); });	
		btn_retry.SetCallback (delegate () { UIController.Instance.Result_Retry (); });		
		btn_share.SetCallback (delegate () 
        {   
            // Shares the score as read at click time, not the value copied into the label when the
            // screen opened.
            ShareController.Instance.ShareText_Score(GameController.Instance.gc_score.score);
        });
	}

	void LateUpdate()
	{
		if (!isShowing)
			return;

		// The back key acts the same as the home button.
		if (UIController.Instance.LateUpdate_BackBtn(UIView.Result))
			UIController.Instance.Result_Home ();
	}

	#region Debug
	[ContextMenu("Debug")]
	void d_debug()
	{
	}
	#endregion


}
