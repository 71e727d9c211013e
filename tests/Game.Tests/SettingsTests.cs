using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

/// <summary>J17: the settings' handlers (SettingsManager, QualitySlider, AudioSlider) save their keys
/// and change what reads them.</summary>
public class SettingsTests : JobTest
{
    [Fact]
    public void TheQualitySliderAppliesItsPendingLevelToTheEffects()
    {
        GameObject view = new GameObject("Primary Camera");
        view.SetActive(false);
        view.AddComponent<CameraManager>();
        RadialBlur blur = view.AddComponent<RadialBlur>();
        blur.shader = Shader.Find("RadialBlur");
        view.SetActive(true);
        GameObject menu = new GameObject("Quality");
        menu.SetActive(false);
        QualitySlider quality = menu.AddComponent<QualitySlider>();
        Text label = quality.qualityText = new GameObject("Label").AddComponent<Text>();
        menu.SetActive(true);
        StandIn.Step();
        Assert.Equal("High", label.text);

        for (int i = 0; i < 3; i++) quality.Decrease();
        quality.Apply();
        Assert.Equal("Very Low", label.text);
        Assert.Equal((0, 1), (PlayerPrefs.GetInt("Quality Level"), QualitySettings.GetQualityLevel()));
        Assert.Equal((true, false, false, false, false, false), (BlobShadow.Enabled, GarageShadows.Enabled, blur.enabled, Flare.enabled, CustomHalo.useMultiplier, SkidMarks.Enabled));

        quality.Decrease();
        quality.Apply();
        Assert.Equal("Ultra", label.text);
        Assert.Equal((4, 4), (PlayerPrefs.GetInt("Quality Level"), QualitySettings.GetQualityLevel()));
        Assert.Equal((false, true, true, true, true, true), (BlobShadow.Enabled, GarageShadows.HD, blur.enabled, Flare.enabled, CustomHalo.useMultiplier, SkidMarks.Enabled));
        RenderTexture cube = (RenderTexture)Shader.GetGlobalTexture("_CarCube");
        Assert.Same(RealtimeReflection.CubeMap, cube);
        Assert.Equal(128, cube.width);

        // A choice not applied is forgotten.
        quality.Increase();
        quality.Revert();
        Assert.Equal("Ultra", label.text);
    }

    static Slider Volume(bool master)
    {
        GameObject row = new GameObject(master ? "Master" : "Music");
        row.SetActive(false);
        row.AddComponent<AudioSlider>().isMasterVolume = master;
        row.SetActive(true);
        return row.GetComponent<Slider>();
    }

    static float Level(AudioMixer mixer, string name)
    {
        Assert.True(mixer.GetFloat(name, out float value));
        return value;
    }

    [Fact]
    public void TheVolumeSlidersSetTheMixersAndUnmutingRestoresTheSavedVolume()
    {
        AudioMixer gameplay = Resources.Load<AudioMixer>("Gameplay"), music = Resources.Load<AudioMixer>("Music");
        StandIn.AddResource("Gameplay", gameplay);
        StandIn.AddResource("Music", music);
        new GameObject("AudioManager").AddComponent<AudioManager>();
        Slider master = Volume(true), song = Volume(false);
        StandIn.Step();

        master.value = 0.5f;
        song.value = 0f;
        Assert.Equal((-25f, -1000f), (Level(gameplay, "Gameplay Volume"), Level(music, "Music Volume")));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("Master Volume"));
        AudioManager.Mute = true;
        Assert.Equal(-1000f, Level(gameplay, "Gameplay Volume"));
        AudioManager.Mute = false;
        Assert.Equal(-25f, Level(gameplay, "Gameplay Volume"));
    }
}
