/*
 * Times the player car's standing-start runs to 60, 100 and 200 mph and shows them in a Text. Each
 * physics step adds to a run timer, stores each threshold time once per run and rewrites the text.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AccelerationUtility : MonoBehaviour
{
    private Text text;
    private CarPhysics CP;
    float accelTime;
    float time60;
    float time100;
    float time200;

    /// <summary>
    /// Slots 0 to 2 take the threshold times and slot 3 takes the running time.
    /// </summary>
    const string textString =
        "0-60: {0}\n" +
        "0-100: {1}\n" +
        "0-200: {2}\n" +
        "Time: {3}";
    const string numberFormat =
        "00.00";

    bool record60 = true;
    bool record100 = true;
    bool record200 = true;

    void Start()
    {
        CP = GameObject.FindWithTag("Player").GetComponent<CarPhysics>();
        text = GetComponent<Text>();
        text.text = string.Format(textString, numberFormat, numberFormat, numberFormat, numberFormat);
    }

    void FixedUpdate()
    {
        float speed = CP.GetSpeed(CarPhysics.Unit.MilesPerHour);
        // At or below 0.1 mph the car counts as stopped, so the timer and capture flags reset.
        // Returning before the text update leaves the last run's figures on screen.
        if (speed <= 0.1f)
        {
            accelTime = 0;
            record60 = true;
            record100 = true;
            record200 = true;
            return;
        }
        accelTime += Time.deltaTime;

        // The checks can nest because 100 implies 60 and 200 implies 100. Each flag lets its time
        // be stored only on the first step past the mark.
        if (speed >= 60)
        {
            if (record60)
            {
                record60 = false;
                time60 = accelTime;
            }
            if (speed >= 100)
            {
                if (record100)
                {
                    record100 = false;
                    time100 = accelTime;
                }
                if (speed >= 200)
                {
                    if (record200)
                    {
                        record200 = false;
                        time200 = accelTime;
                    }
                }
            }
        }

        // Each time is rounded to hundredths and then padded: 7.346 becomes 734.6, rounds to 735,
        // gives 7.35 and prints as 07.35.
        text.text = string.Format(textString, (Mathf.Round(time60 * 100) / 100).ToString(numberFormat), (Mathf.Round(time100 * 100) / 100).ToString(numberFormat), (Mathf.Round(time200 * 100) / 100).ToString(numberFormat), (Mathf.Round(accelTime * 100) / 100).ToString(numberFormat));
    }
}
