using UnityEngine;
using System.Collections;
using System.IO;

/// <summary>
/// Video player.
/// Using this script will copy the video passed in as a filename from the StreamingAssets
/// folder to a readable and writeable location on the device for playback as the data path
/// and files are compressed.
/// 
/// A singleton pattern is used here to give a convenient way to access plating the video 
/// and to share the file copy between calls.
/// 
/// Using this script operates with the MobileVideoPlayer singleton.
/// </summary>
namespace Briteto {

	public class MobileVideoPlayer : MonoBehaviour {
	
	    // Use this for initialization
	    void Awake() {
	        // The last player to wake becomes the shared instance and survives scene loads.
	        Instance = this;
			DontDestroyOnLoad(gameObject);
			isPlaying = false;
        }
	
	    void OnDestroy() {
	        Instance = null;
	    }

		private bool isPlaying = false;
		public static MobileVideoPlayer Instance { get; set; }

		/// <summary>
		/// Every static member goes through Instance, so a player object must be alive.
		/// </summary>
		public static bool IsPlaying {
			get { return Instance.isPlaying; }
			private set { Instance.isPlaying = value; }
		}

		public static Coroutine PlayVideo(string filename, Color backgroundColour, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) {
			
	        // A request made while a copy or playback is in progress is dropped and returns null.
	        if (Instance.isPlaying) {
	            return null; //already playing, get out
	        }
			
			return Instance.StartCoroutine(PlayVideoCoroutine(filename, backgroundColour, controlMode, scalingMode));
		}
		
	    static IEnumerator PlayVideoCoroutine (string filename, Color backgroundColour, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) {
	        // This is set before the copy starts, so calls made during the copy are refused too.
	        Instance.isPlaying = true;

			string videoPath = filename;
	        yield return Instance.StartCoroutine(InitialiseVideo(filename));
	        // Playback always uses the persistent copy, never the streaming-assets path.
	        videoPath = Application.persistentDataPath + "/" + filename;
	        Handheld.PlayFullScreenMovie(videoPath, backgroundColour, controlMode, scalingMode);
	        yield return null; //wait until next frame just in case (this might not be necessary)
	        // The flag clears one frame after PlayFullScreenMovie returns.
	        Instance.isPlaying = false;
	    }
	
	    static IEnumerator InitialiseVideo(string filename) {
	        string inputPath =  Application.streamingAssetsPath + "/" + filename;
	        string outputPath = Application.persistentDataPath + "/" + filename;
	        // Each filename is copied only once; an existing copy is reused as is.
	        if (!File.Exists(outputPath)) {
	            WWW reader = new WWW(inputPath);
	            while(!reader.isDone) yield return null;
	           
	            // A failed read writes nothing, so a later call tries the copy again.
	            if (string.IsNullOrEmpty(reader.error)) File.WriteAllBytes(outputPath, reader.bytes);    
	            reader.Dispose();
	        }
	    }
	
	}
}
