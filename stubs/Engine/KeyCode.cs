// Engine stand-in: UnityEngine.KeyCode, the keys and gamepad buttons, numbered as the engine does.
namespace UnityEngine
{
    public enum KeyCode { None = 0, Return = 13, JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333, JoystickButton4 = 334, JoystickButton5 = 335, JoystickButton8 = 338, JoystickButton9 = 339, JoystickButton10 = 340, JoystickButton19 = 349 }
}
