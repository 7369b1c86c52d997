/*
 * Listens to Unity's log and keeps the last 500 messages that are not excluded, each stamped with
 * UTC time. On the first error or exception it posts that message and the buffered log to the
 * server, together with build, device, login and games-service identifiers. It stops listening
 * before it sends, so each instance sends at most one report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BestHTTP;
using Data;
using UnityEngine;
using Utils;
using Utils.GamesService;

/// <summary>
/// Отлавливает исключения и отправляет их на сервер
/// </summary>
public class ErrorSender : MonoBehaviour
{
	private readonly CircularBuffer<string> _log = new CircularBuffer<string>(500);

	private readonly string[] _exclude =
	{
		"[EGL]",
		"Screen position out of view frustum",
	};

	private void Awake()
	{
		Application.logMessageReceived += OnError;
	}

	private void OnDestroy()
	{
		Application.logMessageReceived -= OnError;
	}

	private void OnError(string condition, string stacktrace, LogType type)
	{
		// The match is a substring anywhere in the message, and excluded messages are neither
		// buffered nor reported, even when they are errors.
		if (_exclude.Any(condition.Contains))
		{
			return;
		}

		// The line is added before sending, so the message that triggers the report is also the
		// last line of the uploaded log.
		_log.PushBack($"{DateTime.UtcNow:MM-dd HH:mm:ss}: {condition} {stacktrace}");

		if (type == LogType.Error || type == LogType.Exception)
		{
			// Unsubscribing before the send means errors raised while building or sending the
			// request cannot start further reports.
			Application.logMessageReceived -= OnError;

			SendErrors(condition);
		}
	}

	private void SendErrors(string error)
	{
		var log = CreateLogString();
		var formFields = new Dictionary<string, string>
		{
			{ "version", Settings.Instance.applicationVersionHACK },
			{ "code", Settings.Instance.bundleVersionCode },
			{ "platform", ((int) Application.platform).ToString() },
			{ "deviceID", PlayerPrefs.GetString("device") },
			{ "loginType", PlayerPrefs.GetInt("loginType").ToString() },
			{ "error", error },
			{ "log", log },
		};
		// With a null default, a missing key leaves playerID out of the form.
		var playerId = PlayerPrefs.GetString("playerId", null);
		if (playerId != null)
		{
			formFields["playerID"] = playerId;
		}
		var gamesServicePlatform = GamesServiceManager.Instance.Platform;
		switch (gamesServicePlatform)
		{
			case GamesServicePlatform.GooglePlayGames:
				formFields["gpgs"] = GamesServiceManager.Instance.GetUserId();
				break;
			case GamesServicePlatform.GameCenter:
				formFields["gc"] = GamesServiceManager.Instance.GetUserId();
				break;
		}

		var request = new HTTPRequest(new Uri("https://game-server.example/UploadClientError"), HTTPMethods.Post);
		foreach (var keyValue in formFields)
		{
			request.AddField(keyValue.Key, keyValue.Value);
		}

		// No callback is attached, so the response and any failure are ignored.
		request.Send();
	}

	private string CreateLogString()
	{
		var stringBuilder = new StringBuilder();

		foreach (var logLine in _log)
		{
			stringBuilder.AppendLine(logLine);
		}

		return stringBuilder.ToString();
	}
}
