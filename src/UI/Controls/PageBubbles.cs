/*
 * Page indicator: each AddBubble appends a prefab dot to the container, and SetActive colors the
 * dot at one index active and every other dot inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls
{
	public class PageBubbles : MonoBehaviour
	{

		[SerializeField]
		private Image _pageBubblePrefab;

		[SerializeField]
		private RectTransform _bubbleContainer;

		[SerializeField]
		private Color _activeColor;
		[SerializeField]
		private Color _inactiveColor;

		private readonly List<Image> _pageBubbles = new List<Image>(); 

		public void SetActive(int index)
		{
			for (int i = 0; i < _pageBubbles.Count; i++)
			{
				// An index outside 0..Count-1, such as -1, leaves every bubble inactive.
				_pageBubbles[i].color = (i == index ? _activeColor : _inactiveColor);
			}
		}

		public void AddBubble()
		{
			CreatePageBubble();
		}

		private void CreatePageBubble()
		{
			var newBubble = Instantiate(_pageBubblePrefab);

			newBubble.transform.SetParent(_bubbleContainer, false);

			_pageBubbles.Add(newBubble);
		}
	}
}
