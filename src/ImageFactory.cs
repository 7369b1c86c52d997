/*
 * Maps sprite asset names to sprites from a serialized array; Initialize must build the lookup
 * before GetSprite runs, which tries the requested name, then an optional fallback name, and
 * otherwise logs a warning and returns null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

[CreateAssetMenu(fileName = "ImageFactory", menuName = "Scriptable Objects/ImageFactory")]
public class ImageFactory : ScriptableObject, IInitializable
{
	[SerializeField] 
	private Sprite[] _sprites;
	private IDictionary<string, Sprite> _spriteDictionary;

	public void Initialize()
	{
		// Two sprites with the same name make ToDictionary throw.
		_spriteDictionary = _sprites.ToDictionary(x => x.name, y => y);
	}

	public Sprite GetSprite(string spriteId, string fallbackSprite = null)
	{
		if (_spriteDictionary.ContainsKey(spriteId))
		{
			return _spriteDictionary[spriteId];
		}
		else if (!string.IsNullOrEmpty(fallbackSprite) && _spriteDictionary.ContainsKey(fallbackSprite))
		{
			Debug.LogWarning($"ImageFactory: using fallback {fallbackSprite} sprite");
			return _spriteDictionary[fallbackSprite];
		}
		
		Debug.LogWarning($"ImageFactory: {spriteId} was not found");
		return null;
	}
}
