// Stand-in for the engine's UI (UnityEngine.UI) and its ads service (UnityEngine.Advertisements):
// nothing is drawn and no video can play. Only the members that the game's scripts and the example
// host call.
using System;

namespace UnityEngine.UI
{
	public class Image : Behaviour
	{
		public Color color = Color.white;
		public float fillAmount = 1f;

		/// <summary>
		/// Keeps the alpha it fades to.
		/// </summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			color.a = alpha;
		}
	}

	public class Text : Behaviour
	{
		public string text = "";
	}
}

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		/// <summary>
		/// Whether an ad is ready, and how a shown ad ends; a test may change them.
		/// </summary>
		public static bool ready = true;
		public static ShowResult result = ShowResult.Finished;

		public static bool isShowing => false;

		public static bool IsReady(string placementId) => ready;

		public static void Show(string placementId)
		{
			Show(placementId, new ShowOptions());
		}

		public static void Show(string placementId, ShowOptions options)
		{
			options.resultCallback?.Invoke(result);
		}
	}
}
