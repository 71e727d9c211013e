/*
 * Sets a 40 by 30 screen and seeds an existing Shot_0.png. Two pictures must then take the next
 * free numbers, Shot_1 and Shot_2, as PNGs of the screen's size, leaving the earlier file
 * untouched.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Taking a picture, through TakePicture.takePicture.</summary>
public class PictureTests : JobTest
{
    [Fact]
    public void WritesAScreenSizedPngNextToTheEarlierOnes()
    {
        Screen.SetResolution(40, 30, true);
        TakePicture camera = new GameObject("Shot").AddComponent<TakePicture>();
        string first = Path.Combine(Application.dataPath, "Shot_0.png");
        File.WriteAllBytes(first, new byte[] { 1, 2, 3 });

        camera.takePicture();
        camera.takePicture();

        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(first));
        foreach (string name in new[] { "Shot_1.png", "Shot_2.png" })
        {
            byte[] png = File.ReadAllBytes(Path.Combine(Application.dataPath, name));
            // The first eight bytes must be the PNG signature; the IHDR width starts at byte 16,
            // after the signature and the chunk's length and type.
            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png[..8]);
            // IHDR: width and height, big-endian.
            Assert.Equal(40, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
            Assert.Equal(30, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
        }
        Assert.False(File.Exists(Path.Combine(Application.dataPath, "Shot_3.png")));
    }
}
