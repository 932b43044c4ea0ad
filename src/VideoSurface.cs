/*
 * Gives the video player a render texture sized to its clip, shows that same texture in a
 * RawImage, and destroys it along with the component.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

using UnityEngine.Rendering;

public class VideoSurface : MonoBehaviour 
{
	public VideoPlayer player;
    public RawImage image;
	RenderTexture text;
	// Use this for initialization
	void Start () 
	{
		text  = new RenderTexture((int)player.clip.width, (int)player.clip.height, 0);
		player.targetTexture = text;
		image.texture = text;
    }

	void OnDestroy()
	{
		Destroy(text);
	}
}
