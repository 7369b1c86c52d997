/*
 * Serializable entry pairing a delay in seconds with a text id and an action-name id.
 * UserComebackPushNotification lists these, localizing the text id and passing the action name
 * unchanged.
 */
using System;
namespace Utils.PushNotification
{
	[Serializable]
	public class TimeStringActionData
	{
		[UnityEngine.SerializeField]
		private int _timeData;
		[UnityEngine.SerializeField]
		private string _textStringId;
		[UnityEngine.SerializeField]
		private string _actionNameStringId;

		public int TimeData { get { return _timeData; } set { _timeData = value; } }
		public string TextStringId { get { return _textStringId; } set { _textStringId = value; } }
		public string ActionNameStringId { get { return _actionNameStringId; } set { _actionNameStringId = value; } }
	}

}
