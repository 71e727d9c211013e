using UnityEngine;
using Xunit;

/// <summary>The music, through MusicPlayer as the scenes, races and level loads call it.</summary>
public class MusicTests : JobTest
{
    [Fact]
    public void PlaysARandomSongThenARacesSongAndFadesOutWhenALevelLoads()
    {
        AudioClip[] songs = { StandIn.AddPlaceholder<AudioClip>("Songs/A"), StandIn.AddPlaceholder<AudioClip>("Songs/B") };
        GameObject music = new GameObject("Music");
        music.SetActive(false);
        music.AddComponent<MusicPlayer>().Songs = songs;
        AudioSource source = music.GetComponent<AudioSource>();
        source.volume = 0.8f;
        music.SetActive(true);
        StandIn.Step();
        Assert.Contains(source.clip, songs);
        Assert.True(source.isPlaying);

        // A race's song that is not there falls back to a random one.
        MusicPlayer.instance.PlaySpecial("Race Song");
        Assert.Contains(source.clip, songs);
        Assert.True(source.isPlaying);

        // A race with a song of its own (RaceInitializer).
        StandIn.AddPlaceholder<AudioClip>("Race Song");
        MusicPlayer.instance.PlaySpecial("Race Song");
        Assert.Equal("Race Song", source.clip.name);
        Assert.True(source.isPlaying);

        // Leaving for the garage: the music fades over the load and stops.
        LoadLevel.loadLevel("Menu");
        StandIn.RunSeconds(0.5f);
        Assert.InRange(source.volume, 0.3f, 0.5f);
        StandIn.RunSeconds(1f);
        Assert.Equal("Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.InRange(source.volume, 0f, 0.02f);
        Assert.False(source.isPlaying);
        StandIn.Step(10);
        Assert.False(source.isPlaying);

        // Back from a bust (BustedRespawn): random songs again, at the player's volume.
        MusicPlayer.instance.PlayRandom();
        Assert.Contains(source.clip, songs);
        Assert.Equal(0.8f, source.volume);
        MusicPlayer.instance.Stop();
        StandIn.Step(10);
        Assert.False(source.isPlaying);
    }
}
