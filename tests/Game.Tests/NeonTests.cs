/*
 * Opens the garage's neon screen for a model named GT and checks buying, colouring, reverting and
 * toggling neon through the menu's handlers, reading back the saved prefs, the model mesh's vertex
 * colour and the live values in ApplyCustomizations.
 */
using UnityEngine;
using Xunit;

/// <summary>Neon underglow through the garage screen's handlers and the model's NeonCustomizer.</summary>
public class NeonTests : JobTest
{
    CustomizerInitializer ui;
    GameObject model;

    void Open(int money)
    {
        PlayerPrefs.SetInt("Money", money);
        model = Garage.Model("GT", m => m.AddComponent<NeonCustomizer>().CarName = "GT");
        ui = Garage.Menu((p, i) => p.AddComponent<BoxCollider>().size = new Vector3(2, 1, 4), model);
        ui.InitializeNeon();
    }

    /// <summary>
    /// The neon colour is read from the first vertex colour of the first mesh under the model;
    /// switched-off neon reads as Color.clear.
    /// </summary>
    Color MeshColor { get { return model.GetComponentInChildren<MeshFilter>().sharedMesh.colors[0]; } }

    /// <summary>
    /// Compares colours as four-component vectors within 1e-4, so tiny float error from the hue and
    /// saturation maths does not fail the check.
    /// </summary>
    static void Near(Color expected, Color actual)
    {
        Assert.True(((Vector4)expected - (Vector4)actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);
    }

    [Fact]
    public void FirstToggleBuysNeonThenColourIsSavedRevertedAndToggledOff()
    {
        Open(15500);
        Assert.Equal("$5,000", ui.NeonText.text);
        Assert.True(ui.NeonNotPurchased.activeSelf);

        // The first toggle buys at the shown price: 15500 - 5000 leaves 10500, and the neon is
        // owned and switched on at once.
        ui.ToggleNeon();
        Assert.Equal(10500, PlayerPrefs.GetInt("Money"));
        Assert.True(ArrayPrefs.GetBool("GTOwnsNeon") && ArrayPrefs.GetBool("GTNeonActive"));
        Assert.Equal("Disable", ui.NeonText.text);
        Assert.True(ApplyCustomizations.NeonActive);

        ui.NeonHue.value = 0.5f;
        ui.NeonSaturation.value = 1f;
        ui.SetNeon();
        Near(new Color(0, 1, 1), new Color(PlayerPrefs.GetFloat("GTNeonR"), PlayerPrefs.GetFloat("GTNeonG"), PlayerPrefs.GetFloat("GTNeonB")));
        // Moving the hue without SetNeon only previews red on the mesh; RevertNeon then goes back
        // to the saved cyan.
        ui.NeonHue.value = 0f;
        Near(Color.red, MeshColor);
        ui.RevertNeon();
        Near(new Color(0, 1, 1), MeshColor);
        Near(new Color(0, 1, 1), ApplyCustomizations.NeonColor);

        ui.ToggleNeon();
        Assert.Equal(10500, PlayerPrefs.GetInt("Money"));
        Assert.False(ArrayPrefs.GetBool("GTNeonActive"));
        Assert.Equal("Enable", ui.NeonText.text);
        Assert.Equal(Color.clear, MeshColor);
        Assert.False(ApplyCustomizations.NeonActive);

        // Saved while off, the colour is kept for when it is switched on again.
        ui.SetNeon();
        ui.ToggleNeon();
        Near(new Color(0, 1, 1), MeshColor);
    }

    [Fact]
    public void TooLittleMoneyBuysNoNeon()
    {
        // 4999 is one short of the 5,000 price, so nothing is bought or charged.
        Open(4999);
        ui.ToggleNeon();
        Assert.True(GameObject.Find("InsufficientFunds").activeSelf);
        Assert.False(ArrayPrefs.GetBool("GTOwnsNeon"));
        Assert.Equal(4999, PlayerPrefs.GetInt("Money"));
        Assert.Equal("$5,000", ui.NeonText.text);
    }
}
