using DG.Tweening;

/// <summary>
/// A UITweenerAnimation group as a DOTween tween, so that it can be put in a Sequence: the tween
/// plays the group when it starts and lasts as long as the group does.
/// </summary>
public static class DOTweenUtil
{
	public static Tween DOPlayTweenAnimation(this UITweenerAnimation _anim, string _name, bool _forward = true, bool _reset = true, bool _independentUpdate = true)
	{
		return DOTween.Sequence()
			.AppendCallback(() => _anim.Play(_name, _forward, _reset))
			.AppendInterval(_anim.Duration(_name))
			.SetTarget(_anim)
			.SetUpdate(_independentUpdate);
	}

	/// <summary>Like DOPlayTweenAnimation, activating the animation's object first.</summary>
	public static Tween DOEnableAndPlayTweenAnimation(this UITweenerAnimation _anim, string _name, bool _forward = true, bool _reset = true)
	{
		return DOTween.Sequence()
			.AppendCallback(() => _anim.EnableAndPlay(_name, _forward, _reset))
			.AppendInterval(_anim.Duration(_name))
			.SetTarget(_anim);
	}
}
