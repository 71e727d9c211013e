/*
 * Plays a menu backdrop by cycling through scripted shots, each moving a camera and a car between
 * two key transforms over its duration. Start slows time to a quarter and picks a random shot.
 * Update advances and wraps the index when a shot ends, activates only that shot's root,
 * interpolates camera, car and wheels, and fades a full-screen Image in and out.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedMenu : MonoBehaviour
{
    [System.Serializable]
    public struct Animations
    {
        [Header("Car")]
        public Transform Key1;
        public float Steer;
        public Transform Key2;
        public float m_Steer;
        public float wheelRotations;
        public AnimatedCar Car;
        [Header("Camera")]
        public Transform m_Key1;
        public Transform m_Key2;
        [Header("Timing")]
        public float Duration;
        public float FadeDuration;
        public GameObject Root;
        [Header("Environment")]
        public int time;
    }

    [System.Serializable]
    public struct AnimatedCar
    {
        public Transform[] wheels;
        public Transform Car;
    }

    float startTime;
    float time;
    int index;
    public Animations[] m_Animations;
    public Transform camera;
    public Image Fade;

    private void Start()
    {
        startTime = Time.time;
        time = Time.time;

        // Time.time is scaled, so each shot's Duration is measured in slowed time and lasts four
        // times as long in real seconds.
        Time.timeScale = 0.25f;

        // The array is indexed directly here, so at least one shot must exist by Start.
        index = Random.Range(0, m_Animations.Length);
        DaylightCycle.SetTime(m_Animations[index].time);
    }

    void Update()
    {
        if (m_Animations == null) { return; }
        if (m_Animations.Length == 0) { return; }

        AudioListener.pause = false;

        time = Time.time - startTime;

        if (m_Animations[index].Duration < time)
        {
            startTime = Time.time;
            time = 0;
            index++;
            while (index >= m_Animations.Length)
            {
                index -= m_Animations.Length;
            }
            DaylightCycle.SetTime(m_Animations[index].time);
        }

        for (int i = 0; i < m_Animations.Length; i++)
        {
            m_Animations[i].Root.SetActive(i == index);
        }

        Animations current = m_Animations[index];
        // percent runs from 0 to 1 across the shot, because the shot is replaced once time exceeds
        // Duration.
        float percent = time / m_Animations[index].Duration;
        camera.position = Vector3.Lerp(current.m_Key1.position, current.m_Key2.position, percent);
        camera.rotation = Quaternion.Lerp(current.m_Key1.rotation, current.m_Key2.rotation, percent);

        current.Car.Car.position = Vector3.Lerp(current.Key1.position, current.Key2.position, percent);
        current.Car.Car.rotation = Quaternion.Lerp(current.Key1.rotation, current.Key2.rotation, percent);

        for (int i = 0; i < current.Car.wheels.Length; i++)
        {
            // Each wheel turns wheelRotations full turns about its local X axis over the course of
            // the shot.
            current.Car.wheels[i].localEulerAngles = new Vector3(percent * current.wheelRotations * 360, 0, 0);
        }

        // FadeDuration marks when the fade-out starts. With Duration 10 and FadeDuration 8, the
        // image fades to black from 8 to 10, and the first second (half of that 2) fades in from
        // black.
        float fadeTime = time - current.FadeDuration;
        float fadeDuration = current.Duration - current.FadeDuration;
        if (fadeTime > 0)
        {
            float fType = (fadeTime / fadeDuration);
            Fade.color = Color.Lerp(Color.clear, Color.black, fType);
        }
        else if (time < fadeDuration / 2)
        {
            fadeDuration /= 2;
            Fade.color = Color.Lerp(Color.black, Color.clear, time / fadeDuration);
        }
        else
        {
            Fade.color = Color.clear;
        }
    }
}
