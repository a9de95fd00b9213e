using UnityEngine;
using System;

namespace Briteto {
    /// <summary>
    /// Mobile play video on inactivity.
    /// Put this script on the main camera in order to detect key presses and play
    /// back a video on inactivity after a defined timeout period. 
    /// This will also loop the video if it plays several times over the inactiviy period.
    /// 
    /// eg.
    /// InactivityTimeOutDuration = 60s
    /// LoopVideoGap = 45s
    /// Length of Video = 10s
	/// 
    /// Play video -> 60s -> Play Video -> 10s -> Video finished -> 45s -> repeat
    /// 
    /// Any key input to Unity or a touch input on devices will reset the inactiviy timeout so
    /// it is recommended that you have this script on an object that is active after start so
    /// the controls will be listned to straight away.
    /// </summary>
    public class MobilePlayVideoOnInactivity : TorusBehaviour {
       
        [Tooltip("Filename of the video with the extentsion (e.g. *.mp4) to be played located in the Assets/StreamingAssets folder")]
        public string[] InactivityVideoName; 

        [Tooltip("Duration (in seconds) of inactivity before the video will be played")]
        public float InactivityTimeOutDuration = 60f;

        [Tooltip("Duration (in seconds) after the video has finished before restarting the video")]
		public float LoopVideoGap = 10f;

        public enum VideoPlayOrder {
            Random,
            Linear
        }

		[SerializeField]
        [Tooltip("The play order for multiple videos.")]
        private VideoPlayOrder order;
        private int lastVidID = 0;
        
        [Tooltip("Colour of any part of the screen which is not playing the video")]
        public Color BackgroundColour = Color.black;

        [Tooltip("Mode of how much control the user should have while watchign the video")]
        public FullScreenMovieControlMode VideoControlMode = FullScreenMovieControlMode.CancelOnInput;

        [Tooltip("Mode of how the video should be scaled onto the device to handle different aspect ratios")]
        public FullScreenMovieScalingMode VideoScalingMode = FullScreenMovieScalingMode.AspectFit;

        [Tooltip("Should we use the LoopVideoGap time before repeating the video playback")]
	    public bool loop = true;
	
	    public bool isPlaying {
	        get { return MobileVideoPlayer.IsPlaying; }
	    }
	
	    private float inactivityTime = 0f;
        
		void Start() {
            inactivityTime = 0f;
            TorusBehaviourManager.AddUpdate(this);
        }

		public override void UpdateScript() {
			// Determine when to reset the inactivty timer.
			// Input.anyKey is true while key is down.
			if(Input.anyKey || Input.anyKeyDown) {
                inactivityTime = 0f;
            }
			
			// Determine when to have the video play
			// Dont play if there is already a video playing, if we are inactive for this ammount of time.
			if (inactivityTime > InactivityTimeOutDuration && !isPlaying) {
				MobileVideoPlayer.PlayVideo(NextVideoName(), BackgroundColour, VideoControlMode, VideoScalingMode);
                
                // Do not use the looping gap feature when only doing one run through.
			    if (loop == false) {
			        inactivityTime = 0f;
			    }
				else {
					// Offset the timer so the video plays again after the loop gap.
					inactivityTime = InactivityTimeOutDuration - LoopVideoGap;
				}
            }

			// This is added after the checks, so a frame that resets the timer still counts its
			// own delta.
			inactivityTime += Time.deltaTime;
        }

        string NextVideoName() {
            switch (order) {
                case VideoPlayOrder.Random:
                    // The integer Range excludes its upper bound, giving 0..Length-1. The array
                    // must not be empty.
                    return InactivityVideoName[UnityEngine.Random.Range(0, InactivityVideoName.Length)];
                case VideoPlayOrder.Linear:
                    // Post-increment means the first call plays index 0, then the videos cycle in
                    // array order.
                    return InactivityVideoName[lastVidID++ % InactivityVideoName.Length];
                default:
                    return InactivityVideoName[0];

            }
        }

        protected override void OnEnable()
        {

        }

        protected override void OnDisable()
        {

        }
    }
}
