/*
 * Owns the tweens of one battle and advances them on each battle frame update. Tweens come from a
 * pool and take their time and waits from the battle's frame timer. Each tween is killed, disposed
 * and dropped once it completes or when the component is disposed.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
	public class BattleTweenComponent : BattleComponent
	{
		private BaseBattleField m_BattleField;
		private List<Tween> m_Tweens;

		protected override void OnAwake()
		{
			m_BattleField = GetParent<BaseBattleField>();
			m_Tweens = new List<Tween>();
			// Subscribes on awake and unsubscribes in OnDisposed, so the battle's frame timer must
			// already exist here.
			m_BattleField.FrameTimer.BattleFrameUpdate += Update;
		}

		protected override void OnDisposed()
		{
			if (m_BattleField?.FrameTimer != null)
			{
				m_BattleField.FrameTimer.BattleFrameUpdate -= Update;
			}
			for (int i = 0; i < m_Tweens.Count; ++i)
			{
				m_Tweens[i].Kill();
				m_Tweens[i].Dispose();
			}
			m_Tweens = null;
		}

		public void Update()
		{
			UpdateCore();
		}

		private void UpdateCore()
		{
			Update(m_Tweens);
		}

		private void Update(List<Tween> tweens)
		{
			for (int i = 0; i < tweens.Count; i++)
			{
				var tween = tweens[i];
				if (tween == null)
				{
					tweens.RemoveAt(i);
					// Stepping back after RemoveAt re-checks the element that moved into this
					// index.
					--i;
				}
				else if (tween.IsCompleted)
				{
					tween.Kill();
					tween.Dispose();
					tweens.RemoveAt(i);
					--i;
				}
				else
				{
					tween.Update();
				}
			}
		}

		private float GetTweenTime()
		{
			return m_BattleField.FrameTimer.FixedTime;
		}

		private ETModel.ETTask<bool> GetTweenTimeInteval(ETCancellationToken token)
		{
			return m_BattleField.FrameTimer.WaitAsync(0, token);
		}

		public ETModel.Tween Create()
		{
			var tween = ETModel.Pool<Tween>.Take(true);
			// The time comes from FixedTime and the interval from a zero-frame wait, so tweens
			// follow battle frames rather than wall-clock time.
			tween.TweenTime(new TweenTime(GetTweenTime)).TweenTimeInterval(new TweenTimeInterval(GetTweenTimeInteval));
			m_Tweens.Add(tween);
			return tween;
		}

		/// <summary>
		/// 为Display使用的Tween，逻辑流程中禁止使用，避免逻辑检验不通过
		/// </summary>
		/// <returns></returns>
		public ETModel.Tween CreateDisplay()
		{
			// Currently identical to Create, so display tweens are updated in the same list as
			// logic tweens.
			return Create();
		}
	}
}
