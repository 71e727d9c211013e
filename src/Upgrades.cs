/*
 * Holds the fixed part catalogs that UpgradeSystem reads by saved index. There is one engine table
 * per layout and cylinder count, one gearbox table per number of speeds, and single tables for
 * brakes, tires, clutches, nitro, suspension and turbos. Each entry carries a cost, a performance
 * value and a brand string; UpgradeSystem turns the performance value into power, grip, brake
 * force, shift time or nitro. The arrays are static and shared by every caller. Entry position is
 * the index saved in PlayerPrefs, so reordering a table changes which part a saved index selects.
 */
using UnityEngine;

public static class Upgrades
{
    /// <summary>
    /// Returns the largest length among the listed tables, never below 14. With the current data,
    /// the 15-entry nitro table makes it 15.
    /// </summary>
    public static int GetUINeeded()
    {
        return Mathf.Max(
            FourSpeed.Length,
            FiveSpeed.Length,
            SixSpeed.Length,
            SevenSpeed.Length,
            SuspensionUpgrades.Length,
            NitroUpgrades.Length,
            TireUpgrades.Length,
            ClutchUpgrades.Length,
            Inline4.Length,
            Inline5.Length,
            Inline6.Length,
            V6.Length,
            V8.Length,
            V10.Length,
            V12.Length,
            V16.Length,
            Flat4.Length,
            Flat6.Length,
            Flat8.Length,
            Flat10.Length,
            Flat12.Length,
            Rotary.Length,
            14
        );
    }

    /// <summary>
    /// Engine arguments are cost, power, brand, engine size, cylinders, layout and an optional
    /// turbo multiplier. Power becomes EnginePower, and the multiplier scales any turbo fitted.
    /// UpgradeSystem reaches this table with code 6.
    /// </summary>
    public static Engine[] Inline4 = new Engine[] {
        new Engine(20000,7,"Atlas Auto",1, 4, EngineType.Inline),
        new Engine(22000,7.2f,"K and M",1, 4,EngineType.Inline,1.2f),
        new Engine(25000,7.5f,"Entity Performance",2, 4, EngineType.Inline,1.2f),
        new Engine(30000,8,"K and M",2, 4, EngineType.Inline,1.5f),
        new Engine(35000,8.1f,"Atlas Auto",2, 4, EngineType.Inline,2),
        new Engine(40000,8.5f,"Entity Performance",2 ,4, EngineType.Inline, 3),
    };

    /// <summary>
    /// Reached with engine code 7.
    /// </summary>
    public static Engine[] Inline5 = new Engine[] {
        new Engine(35000,8.12f,"K and M",2, 5, EngineType.Inline, 0.9f),
        new Engine(60000,10,"K and M",3, 5, EngineType.Inline, 1.9f),
    };

    /// <summary>
    /// Reached with code 8. The first entry has the table's highest turbo multiplier, 4, despite
    /// the lowest power.
    /// </summary>
    public static Engine[] Inline6 = new Engine[] {
        new Engine(20000, 7, "J2Z", 2, 6, EngineType.Inline, 4),
        new Engine(28000, 7.8f, "Entity Performance", 2, 6, EngineType.Inline, 2),
        new Engine(35000,8.2f,"Atlas Auto",3, 6, EngineType.Inline),
        new Engine(40000, 8.8f, "Entity Performance", 3, 6, EngineType.Inline,0.8f),
        new Engine(48000,9.2f,"K and M",3, 6, EngineType.Inline,1.2f),
        new Engine(60000,10,"J2Z",3, 6, EngineType.Inline,2),
    };

    /// <summary>
    /// Reached with engine code 9.
    /// </summary>
    public static Engine[] V6 = new Engine[] {
        new Engine(20000,7.5f,"Entity Performance",1,6, EngineType.V),
        new Engine(26000,7.6f,"K and M",1,6, EngineType.V,1.1f),
        new Engine(32000,8,"Atlas Auto",1,6, EngineType.V),
        new Engine(40000,8.9f,"Atlas Auto",2,6, EngineType.V,1.5f),
        new Engine(50000,9.1f,"Atlas Auto",2 ,6, EngineType.V ,1.8f),
        new Engine(60000,9.9f,"Entity Performance",3,6, EngineType.V,2),
    };

    /// <summary>
    /// Reached with engine code 10.
    /// </summary>
    public static Engine[] V8 = new Engine[] {
        new Engine(24000,7.5f,"Atlas Auto",2,8, EngineType.V,0.8f),
        new Engine(40000,8,"Atlas Auto",3,8, EngineType.V),
        new Engine(50000,9,"K and M",4,8, EngineType.V,1.5f),
        new Engine(60000,10,"Entity Performance",5,8 ,EngineType.V ,1.6f),
    };

    /// <summary>
    /// Reached with engine code 11.
    /// </summary>
    public static Engine[] V10 = new Engine[] {
        new Engine(69000, 10, "K and M", 3, 10, EngineType.V, 0.8f),
        new Engine(78000, 11, "K and M", 4, 10, EngineType.V, 0.9f)
    };

    /// <summary>
    /// Reached with engine code 12.
    /// </summary>
    public static Engine[] V12 = new Engine[] {
        new Engine(62000,10.5f,"Entity Performance",4,12, EngineType.V),
        new Engine(76000,11.1f,"Entity Performance",5,12, EngineType.V,2),
    };

    /// <summary>
    /// Reached with engine code 13.
    /// </summary>
    public static Engine[] V16 = new Engine[] {
        new Engine(100000,11,"K and M",6,16, EngineType.V),
        new Engine(120000,12,"Epsilon Engines",6,16, EngineType.V,2.5f),
    };

    /// <summary>
    /// Reached with engine code 1.
    /// </summary>
    public static Engine[] Flat4 = new Engine[] {
        new Engine(22000,7,"K and M",1,4, EngineType.Flat),
        new Engine(28000,7.81f,"Entity Performance",1,4, EngineType.Flat, 2),
        new Engine(35000,8,"K and M",2,4, EngineType.Flat, 1.5f),
        new Engine(40000,8.6f,"Boxer Performance Engines",2,4, EngineType.Flat,1.5f),
    };

    /// <summary>
    /// Reached with engine code 2.
    /// </summary>
    public static Engine[] Flat6 = new Engine[] {
        new Engine(36000,8.4f,"K and M",1,6, EngineType.Flat),
        new Engine(45000,8.6f,"Boxer Performance Engines",2,6, EngineType.Flat, 2.5f),
    };

    /// <summary>
    /// Reached with code 3. Its single entry makes index 0 the only valid saved index.
    /// </summary>
    public static Engine[] Flat8 = new Engine[] {
        new Engine(60000,9.5f,"Boxer Performance Engines",3,8, EngineType.Flat,2),
    };

    /// <summary>
    /// Reached with code 4; only index 0 exists.
    /// </summary>
    public static Engine[] Flat10 = new Engine[] {
        new Engine(60000,10f,"Boxer Performance Engines",4,10, EngineType.Flat,2),
    };

    /// <summary>
    /// Reached with code 5; only index 0 exists.
    /// </summary>
    public static Engine[] Flat12 = new Engine[] {
        new Engine(70000,11,"Boxer Performance Engines",5,12, EngineType.Flat, 3),
    };

    /// <summary>
    /// Reached with code 14. Cylinders is given as 0 for both entries.
    /// </summary>
    public static Engine[] Rotary = new Engine[] {
        new Engine(32000,8,"K and M",1,0, EngineType.Rotary, 3),
        new Engine(90000,9,"K and M",4,0, EngineType.Rotary, 3.4f),
    };

    /// <summary>
    /// GearBox arguments are cost, upshift speeds in gear order, a power change added to Torque,
    /// and brand. This table serves GearboxType 4, which copies the first four speeds of each
    /// entry.
    /// </summary>
    public static GearBox[] FourSpeed = new GearBox[] {
        new GearBox(6000,new int[]{33,70,105,145}, 0.5f, "Final Drive Transmissions"),
        new GearBox(6200,new int[]{44,74,110,130}, 1, "Garteg"),
        new GearBox(8000,new int[]{48,80,130,180}, -0.8f, "Atlas Auto"),
        new GearBox(20000,new int[]{36,80,103,145}, 3, "Final Drive Transmissions"),
    };

    /// <summary>
    /// Serves GearboxType 5. Two entries lower Torque through a negative power change.
    /// </summary>
    public static GearBox[] FiveSpeed = new GearBox[] {
        new GearBox(10000,new int[]{35,54,78,100,177}, -0.2f, "Atlas Auto"),
        new GearBox(15000,new int[]{35,54,78,100,151}, 0.5f, "Atlas Auto"),
        new GearBox(20000,new int[]{50,83,110,145,193}, 0, "Entity Performance"),
        new GearBox(25000,new int[]{50,83,110,145,196}, 0.5f, "Entity Performance"),
        new GearBox(30000,new int[]{40,75,99,136,240}, -1f, "Final Drive Transmissions"),
    };

    /// <summary>
    /// Serves GearboxType 6, which copies six speeds per entry.
    /// </summary>
    public static GearBox[] SixSpeed = new GearBox[] {
        new GearBox(12500,new int[]{25,64,87,102,134,177}, 0, "Garteg"),
        new GearBox(27500,new int[]{43,60,74,110,160,209}, 0.5f, "Final Drive Transmissions"),
        new GearBox(30000,new int[]{25,64,87,102,134,245}, 0, "Atlas Auto"),
        new GearBox(35000,new int[]{35,78,97,167,205,268}, 1.01f, "Entity Performance"),
        new GearBox(35000,new int[]{43,75,102,155,210,275}, 1f, "Garteg"),
    };

    /// <summary>
    /// Chosen for any GearboxType other than 4, 5 or 6, including the default 0. The third and
    /// fourth entries share upshift speeds and differ only in cost and power change, as do the
    /// sixth and seventh.
    /// </summary>
    public static GearBox[] SevenSpeed = new GearBox[] {
        new GearBox(10000, new int[]{27, 42, 62, 87, 107, 127, 177},-0.1f, "Garteg"),
        new GearBox(26000,new int[]{43,60,74,89,103,145,201}, 0, "Final Drive Transmissions"),
        new GearBox(25000,new int[]{34,57,81,102,125,168,224}, -1, "Atlas Auto"),
        new GearBox(27500,new int[]{34,57,81,102,125,168,224}, 0, "Atlas Auto"),
        new GearBox(32500,new int[]{45,64,87,109,135,176,248}, 0, "Final Drive Transmissions"),
        new GearBox(40000,new int[]{45,64,87,109,148,187,279}, -1, "Final Drive Transmissions"),
        new GearBox(49000, new int[]{45,64,87,109,148,187,279}, 0, "Final Drive Transmissions"),
        new GearBox(64000,new int[]{53,86,119,159,201,220,300}, 1, "Garteg"),
    };

    /// <summary>
    /// Catalog row for one engine. UpgradeSystem reads power and turboMultiplier from it.
    /// </summary>
    public struct Engine
    {
        public int cost;
        public float power;
        public string Name;
        public int Cylinders;
        public EngineType engineType;
        public int EngineSize;
        /// <summary>
        /// Multiplies turbo power on this engine: values below 1 reduce a fitted turbo, values
        /// above raise it.
        /// </summary>
        public float turboMultiplier;

        /// <summary>
        /// Leaving out the turbo argument gives a turbo multiplier of 1.
        /// </summary>
        public Engine(int Cost, float Power, string Brand, int size, int cylinders, EngineType type)
        {
            cost = Cost;
            power = Power;
            EngineSize = size;
            Name = Brand;
            Cylinders = cylinders;
            engineType = type;
            turboMultiplier = 1f;
        }
        public Engine(int Cost, float Power, string Brand, int size, int cylinders, EngineType type,float turbo)
        {
            cost = Cost;
            power = Power;
            EngineSize = size;
            Name = Brand;
            Cylinders = cylinders;
            engineType = type;
            turboMultiplier = turbo;
        }
    }

    public struct GearBox
    {
        public int cost;
        /// <summary>
        /// Upshift speed per gear, ascending in every table here.
        /// </summary>
        public int[] Gears;
        /// <summary>
        /// Added straight to Torque in UpgradeSystem, and through it to ApplyCustomizations.Power.
        /// </summary>
        public float PowerChange;
        public string Name;

        public GearBox(int Cost, int[] gears, float powerChange, string Brand)
        {
            cost = Cost;
            Gears = gears;
            Name = Brand;
            PowerChange = powerChange;
        }

        /// <summary>
        /// Builds a fresh array with one gear per upshift speed, setting only upshiftSpeed;
        /// {33,70,105,145} becomes four gears.
        /// </summary>
        public CarPhysics.Gear[] GetGears()
        {
            CarPhysics.Gear[] g = new CarPhysics.Gear[Gears.Length];
            for (int i = 0; i < g.Length; i++)
            {
                CarPhysics.Gear gear;
                gear = new CarPhysics.Gear();
                gear.upshiftSpeed = Gears[i];
                g[i] = gear;
            }
            return g;
        }
    }

    /// <summary>
    /// Its power replaces the prefab's brake force outright rather than adding to it.
    /// </summary>
    public struct Brakes
    {
        public int cost;
        public float power;
        public string Name;

        public Brakes(int Cost, float Power, string Brand)
        {
            cost = Cost;
            power = Power;
            Name = Brand;
        }
    }

    /// <summary>
    /// Its power is the tire grip before GripMultiplier scales the part above the stock tire grip.
    /// </summary>
    public struct Tires
    {
        public int cost;
        public float power;
        public string Name;


        public Tires(int Cost, float Power, string Brand)
        {
            cost = Cost;
            power = Power;
            Name = Brand;
        }
    }

    /// <summary>
    /// Its shiftTime replaces the prefab's shift delay; a lower value means a faster shift.
    /// </summary>
    public struct Clutch
    {
        public int cost;
        public float shiftTime;
        public string Name;

        public Clutch(int Cost, float ShiftTime, string Brand)
        {
            cost = Cost;
            shiftTime = ShiftTime;
            Name = Brand;
        }
    }

    /// <summary>
    /// Its Power is used directly as NitroPower.
    /// </summary>
    public struct Nitro
    {
        public int cost;
        public float Power;
        public string Name;

        public Nitro(int Cost, float power, string Brand)
        {
            cost = Cost;
            Power = power;
            Name = Brand;
        }
    }

    /// <summary>
    /// Its GripGain replaces DefaultSuspension as the suspension grip before scaling.
    /// </summary>
    public struct Suspension
    {
        public int cost;
        public float GripGain;
        public string Name;

        public Suspension(int Cost, float gripGain, string Brand)
        {
            cost = Cost;
            GripGain = gripGain;
            Name = Brand;
        }
    }

    /// <summary>
    /// Its Power is multiplied by the engine's turboMultiplier and by ForceMultiplier.
    /// </summary>
    public struct Turbo
    {
        public int cost;
        public float Power;
        public string Name;

        public Turbo(int Cost, float power, string Brand)
        {
            cost = Cost;
            Power = power;
            Name = Brand;
        }
    }

    /// <summary>
    /// Layout tag stored on each Engine and on UpgradeSystem's stock engine. The tables here use V,
    /// Inline, Flat and Rotary.
    /// </summary>
    public enum EngineType
    {
        V,
        Inline,
        Flat,
        Rotary,
        W
    }

    /// <summary>
    /// Ten steps, with power rising by 0.6 from 8.6 to 14 as cost rises.
    /// </summary>
    public static Brakes[] BrakeUpgrades = new Brakes[]
    {
        new Brakes(400, 8.6f, "Atlas Auto"),
        new Brakes(1600, 9.2f, "Atlas Auto"),
        new Brakes(3600, 9.8f, "Entity Performance"),
        new Brakes(6400, 10.4f, "Brenco"),
        new Brakes(10000, 11f, "Atlas Auto"),
        new Brakes(14400, 11.6f, "Entity Performance"),
        new Brakes(18400, 12.2f, "Entity Performance"),
        new Brakes(25600, 12.8f, "Brenco"),
        new Brakes(32000, 13.4f, "Brenco"),
        new Brakes(40000, 14, "Brenco"),
    };

    /// <summary>
    /// Grip rises by 0.03 per step, from 0.43 to 0.7.
    /// </summary>
    public static Tires[] TireUpgrades = new Tires[]
   {
        new Tires(500, 0.43f, "Mitto"),
        new Tires(2000, 0.46f, "GoodWear"),
        new Tires(4500, 0.49f, "McLin"),
        new Tires(8000, 0.52f, "GoodWear"),
        new Tires(12500, 0.55f, "GoodWear"),
        new Tires(18000, 0.58f, "Mitto"),
        new Tires(24500, 0.61f, "McLin"),
        new Tires(32000, 0.64f, "Mitto"),
        new Tires(40500, 0.67f, "GoodWear"),
        new Tires(50000, 0.7f, "McLin"),
   };

    /// <summary>
    /// Shift time falls by 0.02 per step, from 0.28 to 0.1, as cost rises.
    /// </summary>
    public static Clutch[] ClutchUpgrades = new Clutch[]
    {
        new Clutch(500, 0.28f, "Atlas Auto"),
        new Clutch(1000, 0.26f, "Entity Performance"),
        new Clutch(2000, 0.24f, "Garteg"),
        new Clutch(4000, 0.22f, "Entity Performance"),
        new Clutch(8000, 0.2f, "Final Drive Transmissions"),
        new Clutch(12000, 0.18f, "Atlas Auto"),
        new Clutch(16000, 0.16f, "Garteg"),
        new Clutch(20000, 0.14f, "Entity Performance"),
        new Clutch(24000, 0.12f, "Garteg"),
        new Clutch(28000, 0.1f, "Final Drive Transmissions"),
    };

    /// <summary>
    /// Fifteen steps, with nitro power from 1 to 15.
    /// </summary>
    public static Nitro[] NitroUpgrades = new Nitro[]
    {
        new Nitro(200, 1, "Entity Performance"),
        new Nitro(900, 2, "Entity Performance"),
        new Nitro(2000, 3, "K and M"),
        new Nitro(3500, 4, "Entity Performance"),
        new Nitro(5500, 5, "K and M"),
        new Nitro(8000, 6, "K and M"),
        new Nitro(11000, 7, "K and M"),
        new Nitro(14000, 8, "Entity Performance"),
        new Nitro(18000, 9, "Entity Performance"),
        new Nitro(22000, 10, "K and M"),
        new Nitro(27000, 11, "K and M"),
        new Nitro(32000, 12, "Entity Performance"),
        new Nitro(37500, 13, "Entity Performance"),
        new Nitro(43500, 14, "K and M"),
        new Nitro(50000, 15, "K and M"),
    };

    /// <summary>
    /// Grip gain rises by 0.025 per step, from 0.45 to 0.6. The first entry equals UpgradeSystem's
    /// default DefaultSuspension, so at that default it adds no grip.
    /// </summary>
    public static Suspension[] SuspensionUpgrades = new Suspension[]
    {
        new Suspension(1000,0.45f,"Atlas Auto"),
        new Suspension(4000,0.475f,"Entity Performance"),
        new Suspension(9000,0.5f,"Atlas Auto"),
        new Suspension(16000,0.525f,"Entity Performance"),
        new Suspension(25000,0.55f,"Atlas Auto"),
        new Suspension(36000,0.575f,"Atlas Auto"),
        new Suspension(49000,0.6f,"Entity Performance"),
    };

    /// <summary>
    /// Fifteen steps of 0.1, from 0.1 to 1.5. Only entries after index 7, whose power is 0.8,
    /// trigger the loud blow-off.
    /// </summary>
    public static Turbo[] TurboUpgrades = new Turbo[]
    {
        new Turbo(200, 0.1f, "Atlas Auto"),
        new Turbo(900, 0.2f , "Atlas Auto"),
        new Turbo(2000, 0.3f , "Entity Performance"),
        new Turbo(3500, 0.4f , "K and M"),
        new Turbo(5500, 0.5f , "Atlas Auto"),
        new Turbo(8000, 0.6f , "Entity Performance"),
        new Turbo(11000, 0.7f , "Atlas Auto"),
        new Turbo(14000, 0.8f , "Entity Performance"),
        new Turbo(18000, 0.9f , "Atlas Auto"),
        new Turbo(22000, 1f , "K and M"),
        new Turbo(27000, 1.1f , "K and M"),
        new Turbo(32000, 1.2f , "K and M"),
        new Turbo(37500, 1.3f , "Entity Performance"),
        new Turbo(43500, 1.4f , "Atlas Auto"),
        new Turbo(50000, 1.5f , "K and M"),
    };
}
