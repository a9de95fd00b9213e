/*
 * Shows a rolling frames-per-second readout in a UI Text on the same object, coloured by speed.
 * Start finds the label and registers with TorusBehaviourManager, which then drives UpdateScript
 * each frame. UpdateScript averages per-frame rates over each updateInterval and rewrites the
 * label when the interval runs out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    public class FPSCounter
        : Singleton<FPSCounter>
    {
        ////////////////////////////////////////////////////////////////////////////////////
        public Text Label;
        public float updateInterval = 0.5f;

        private float accum = 0;
        private int frames = 0;
        private float timeleft;

        ////////////////////////////////////////////////////////////////////////////////////
        private void Start()
        {
            DontDestroy();
            timeleft = updateInterval;

            // Replaces any label assigned in the inspector with the Text found on this object.
            Label = GetComponent<Text>();

            TorusBehaviourManager.AddUpdate(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }

        public override void UpdateScript()
        {
            base.UpdateScript();

            timeleft -= Time.deltaTime;
            // Adds this frame's instantaneous rate scaled by timeScale, so the shown value is an
            // average of per-frame rates. Example: 25 frames of 0.02 s at timeScale 1 add 50 each;
            // after 0.5 s accum is 1250, giving 50.00 FPS in green.
            accum += Time.timeScale / Time.deltaTime;
            frames++;

            // Interval ended - update GUI text and start new interval
            if (timeleft <= 0.0)
            {
                // display two fractional digits (f2 format)
                float fps = accum / frames;
                string format = String.Format("{0:F2} FPS", fps);

                if (Label != null)
                {
                    Label.text = format;
                    if (fps < 10)
                    {
                        Label.color = Color.red;
                    }
                    else if (fps < 25)
                    {
                        Label.color = Color.yellow;
                    }
                    else
                    {
                        Label.color = Color.green;
                    }

                    timeleft = updateInterval;
                    accum = 0.0F;
                    frames = 0;
                }
            }
        }
    }
}
