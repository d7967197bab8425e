/*
 * Shows a smoothed frame rate, using a moving average that keeps 10% of each new frame time. For
 * example, an average of 0.02 s and a frame of 0.03 s gives 0.021 s, shown as "47 Fps". When
 * Time.timeScale is zero, it shows "Pause" instead.
 */
using Zensator.DinoHatchery;


using UnityEngine;
using UnityEngine.UI;

namespace Zensator.DinoHatchery {
    public class DhFpsInfo : MonoBehaviour
    {
        public Text FpsText;
        float deltaTime;


        // Use this for initialization
        public void Awake()
        {
            this.deltaTime = 0f;
            if (null == this.FpsText)
            {
                this.FpsText = this.gameObject.GetComponent<Text>();
            }
        }
        // Update is called once per frame
        public void Update()
        {
            if (0f == Time.timeScale)
            {
                this.FpsText.text = "Pause";
                return;
            }
            // Starting from 0, early readings are high: a first frame of 0.016 s gives an average
            // of 0.0016 s, shown as 625.
            this.deltaTime += (Time.deltaTime - this.deltaTime) * 0.1f;
            this.FpsText.text = ((int)(1f / this.deltaTime)).ToString() + " Fps";
        }
    }
}
