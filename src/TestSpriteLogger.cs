/*
 * Drives a sprite shader from the Inspector. Every frame, UpdateMat copies the sprite's atlas size
 * and rectangle, Peak and Height into the renderer's material. The Play methods set a rotation of
 * plus or minus 40 and tween Peak through a curve, and the context-menu entries start those tweens
 * after a 0.01 s interval. Because UpdateMat runs every frame, a label holding an integer
 * overrides the rotation the Play methods set.
 */
using UnityEngine;
using DG.Tweening;
using System;


public class TestSpriteLogger : MonoBehaviour 
{
	public float Peak;

	[Space(20f)]
	public AnimationCurve CurveHeight;

	[Space(20f)]
	public AnimationCurve CurvePeak;
    public AnimationCurve CurvePeakUD;
    public AnimationCurve CurvePeakLR;

    public float Height = 0.8f;

	public float FromHeight = 2f;
	public float GoalHeight = 5f;
	public float HeightTime = 1f;
	public float PeakTime = 1f;
    public bool b_randomPeakTime = true;

    public UILabel lbl;

    SpriteRenderer _spr;
	/// <summary>
	/// Looked up once and cached in _spr.
	/// </summary>
	public SpriteRenderer spr{ get{ if(_spr == null){ _spr = GetComponent<SpriteRenderer>(); } return _spr; } }

    void UpdateMat( )
    {
        // Reading material on a renderer gives that renderer its own material instance, so these
        // values affect only this sprite.
        spr.material.SetVector("_AtlasSize", new Vector2(spr.sprite.texture.width, spr.sprite.texture.height));
        // textureRect is the sprite's area within its texture, in pixels.
        spr.material.SetVector("_AtlasRect", new Vector4(spr.sprite.textureRect.x, spr.sprite.textureRect.y, spr.sprite.textureRect.width, spr.sprite.textureRect.height));

        spr.material.SetFloat("_Peak", Peak);
        spr.material.SetFloat("_Height", Height);

        if(lbl != null)
        {
            int i = 0;
            // Only text that parses as an int sets _Rotation; otherwise the value from the last
            // Play call stays.
            if(int.TryParse(lbl.text, out i)) spr.material.SetFloat("_Rotation", i);
        }
    }

    /// <summary>
    /// Left and Up tween from 1 to 0, while Right and Down tween from 0 to 1; left and right read
    /// CurvePeakLR, up and down read CurvePeakUD. With b_randomPeakTime the duration is PeakTime
    /// times a random factor between 1 and 1.5; otherwise Range(1, 1) gives exactly PeakTime.
    /// </summary>
    public void PlayLeft()
    {
        spr.material.SetFloat("_Rotation", -40f);
        DOTween.To(x => {
            Peak = CurvePeakLR.Evaluate(x);
        }, 1f, 0f, PeakTime * UnityEngine.Random.Range(1f, (b_randomPeakTime ? 1.5f : 1f))).SetEase(CurvePeak);
    }

    public void PlayRight()
    {
        spr.material.SetFloat("_Rotation", -40f);
        DOTween.To(x => {
            Peak = CurvePeakLR.Evaluate(x);
        }, 0f, 1f, PeakTime * UnityEngine.Random.Range(1f, (b_randomPeakTime ? 1.5f : 1f))).SetEase(CurvePeak);
    }

    public void PlayUp()
    {
        spr.material.SetFloat("_Rotation", 40f);
        DOTween.To(x => {
            Peak = CurvePeakUD.Evaluate(x);
        }, 1f, 0f, PeakTime * UnityEngine.Random.Range(1f, (b_randomPeakTime ? 1.5f : 1f))).SetEase(CurvePeak);
    }

    public void PlayDown()
    {
        spr.material.SetFloat("_Rotation", 40f);
        DOTween.To(x => {
            Peak = CurvePeakUD.Evaluate(x);
        }, 0f, 1f, PeakTime * UnityEngine.Random.Range(1f, (b_randomPeakTime ? 1.5f : 1f))).SetEase(CurvePeak);
    }

	#region frequently used

	public void addListeners( )
	{

	}

	public void removeListeners( )
	{
		
	}

	#endregion

	// Use this for initialization
	void Awake( )
	{

	}
	
	// Use this for initialization
	void Start( )
	{
		addListeners( );
	}

	void OnDestroy()
	{
		removeListeners( );
	}
	
	// Update is called once per frame
	void Update( )
	{
        UpdateMat();
	}

	#region debug

	[ContextMenu("Debug")]
	void d_debug( )
	{
		DOTween.Sequence( )
			.AppendInterval(0.01f)
			.AppendCallback( ( ) => { 
				DOTween.To(x => {
					// Sweeps Peak from 0 to 2π over PeakTime.
					Peak = x * 3.1415927f * 2f;
				}, 0f, 1f, PeakTime).SetEase(CurvePeak); 
			} );
	}

	[ContextMenu("Left")]
	void d_left( )
	{
		DOTween.Sequence( )
			.AppendInterval(0.01f)
			.AppendCallback( ( ) => { PlayLeft(); } );
	}

	[ContextMenu("Right")]
	void d_right( )
	{
		DOTween.Sequence( )
			.AppendInterval(0.01f)
			.AppendCallback( ( ) => { PlayRight(); } );
	}

	[ContextMenu("Up")]
	void d_up( )
	{
		DOTween.Sequence( )
			.AppendInterval(0.01f)
			.AppendCallback( ( ) => { PlayUp(); } );
	}

	[ContextMenu("Down")]
	void d_down( )
	{
		DOTween.Sequence( )
			.AppendInterval(0.01f)
			.AppendCallback( ( ) => { PlayDown(); } );
	}

	#endregion
}
