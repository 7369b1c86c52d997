/*
 * Debug notification with a serialized delay; Init turns it off outside debug builds, though the
 * controller's ReduceTestPushTime can enable it again.
 */
namespace Utils.PushNotification
{
	using UnityEngine;

	public class TestNotification : PushNotificationBase
	{
		[SerializeField]
		private string testTitle;
		[SerializeField]
		private string testText;
		[SerializeField]
		private int releaseTime;

		public int ReleaseTime
		{
			get { return releaseTime; }
			set { releaseTime = value; }
		}

		public override void Init()
		{
			base.Init();
			if (!Debug.isDebugBuild) _enabled = false;
		}

		protected override NotificationData[] ProcessNotifications()
		{
			// testText is sent as the text and testTitle as the action name.
			return new NotificationData[] { new NotificationData(id, testText, testTitle, releaseTime) };
		}

		public override void DrawInspector() { }
	}
}
