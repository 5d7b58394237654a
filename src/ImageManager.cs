/*
 * CreateSprite makes the Image when the ref is null and gives it a sprite from the default texture
 * at once; when name starts with "http" it also starts a download that swaps in the fetched
 * picture, keeping the default on a request error or bytes that fail to load.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

// Makes images that show a default texture at once and, for a URL, the downloaded picture
public class ImageManager : MonoBehaviour
{
	public void CreateSprite(ref Image image, string name, Texture2D defaultTexture)
	{
		if (image == null)
		{
			image = new GameObject(name).AddComponent<Image>();
		}

		image.sprite = MakeSprite(defaultTexture, name);

		if (name.StartsWith("http"))
		{
			StartCoroutine(Download(image, name));
		}
	}

	IEnumerator Download(Image image, string url)
	{
		WWW www = new WWW(url);
		yield return www;

		Texture2D texture = new Texture2D(2, 2);
		if (string.IsNullOrEmpty(www.error) && texture.LoadImage(www.bytes))
		{
			image.sprite = MakeSprite(texture, url);
		}
	}

	Sprite MakeSprite(Texture2D texture, string name)
	{
		Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
		sprite.name = name;
		return sprite;
	}
}
