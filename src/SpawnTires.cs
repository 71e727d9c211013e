using UnityEngine;

/// <summary>
/// This class spawns the wheels.
/// </summary>
public class SpawnTires : MonoBehaviour
{
	/// <summary>
	/// Spawn the wheels.
	/// Note that the order of the assigned wheels is as follows:
	/// 
	/// 	0 - Left Front
	/// 	1 - Right Front
	/// 	2 - Left Rear
	/// 	3 - Right Rear
	/// 
	/// Additional wheels can be added just after these.
	/// </summary>
	public Transform [] wheels;

	public Material WheelMat;

	/// <summary>
	/// An array of generated wheel renders closely related to the <see cref="wheels"/> array.
	/// </summary>
	/// <remarks>The contents of this array is guaranteed to share the same order as set out in the <see cref="wheels"/> array.</remarks>
	[HideInInspector]
	public GameObject [] SpawnedTires;

	/// <summary>
	/// Static and filled once from the first spawned rim, so every car after that scales from the
	/// same untouched UVs.
	/// </summary>
	public static Vector2 [] OriginalUVs;

	/// <summary>
	/// Guards against a second run, since both Awake and SpawnTiresHelper can call Spawn.
	/// </summary>
	private bool spawned;

	void Awake ()
	{
		Spawn();
	}

	public void Spawn ()
	{
		if(spawned)return;

		spawned = true;

		// Uses the shared instance when one exists, otherwise the nearest CarChooser above this
		// object.
		CarChooser chooser = CarChooser.instance ?? GetComponentInParent <CarChooser>();

		// Stays 0 when this object is not in CarModels, so the first prefab's measurements are
		// used.
		int CarModel = 0;

		for(int i = 0; i < chooser.CarModels.Count; i ++)
		{
			if(chooser.CarModels[i] == null)continue;

			if(chooser.CarModels[i].Equals(gameObject))
			{
				CarModel = i;
			}
		}

		// Wheel sizes come from the physics prefab that matches this visual model, at the same
		// index.
		CarPhysics carPhysics = chooser.CorrespondingPrefabs[CarModel].GetComponent <CarPhysics>();

		SpawnedTires = new GameObject[ wheels.Length ];

		// The average wheel z splits front from rear: wheels behind it count as rear. With z
		// values 1.4, 1.4, -1.3, -1.3 the mid point is 0.05.
		float MidPoint = 0;

		for(int i = 0; i < wheels.Length; i ++)
		{
			MidPoint += wheels[i].localPosition.z;
		}

		MidPoint /= wheels.Length;

		for(int i = 0; i < wheels.Length; i ++)
		{
			// Wheels left of the car centre get +1 and right wheels -1; this sign flips the tyre
			// by 180 degrees and pushes it outward.
			int side = transform.InverseTransformPoint(wheels[i].position).x < 0 ? 1 : -1;

			SpawnedTires[ i ] = Instantiate(GraphicsManager.instance.CarWheel);
			SpawnedTires[ i ].transform.parent = wheels[ i ];
			SpawnedTires[ i ].transform.localEulerAngles = new Vector3(0, (side < 0 ? 180 : 0), 0);

			if(OriginalUVs == null)
			{
				OriginalUVs = SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshFilter>().sharedMesh.uv;
			}

			SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshRenderer>().sharedMaterial = WheelMat;

			if(wheels[i].localPosition.z < MidPoint)
			{
				//Rear Wheel:
				SpawnedTires[ i ].transform.localPosition = new Vector3(side * (carPhysics.rearWheelWidth * 0.5f), 0, 0);
				SpawnedTires[ i ].transform.localScale = new Vector3(carPhysics.rearWheelWidth, carPhysics.rearWheelDiameter, carPhysics.rearWheelDiameter);

				//Making sure that the car is sitting properly on the ground
				Vector3 p = transform.InverseTransformPoint(wheels[ i ].position);
				
				// Putting the wheel centre at half the diameter above the car origin makes the
				// tyre touch the ground plane; a 0.7 diameter gives 0.35.
				p.y = carPhysics.rearWheelDiameter / 2;


				//Manipulating wheel position
				wheels[ i ].position = transform.TransformPoint(p);


				// Reading .mesh gives this tyre its own mesh copy, so changing its UVs leaves
				// other cars unchanged.
				Mesh M = SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshFilter>().mesh;
				Vector2[] UVs = OriginalUVs.Clone() as Vector2[];

				for(int k = 0; k < UVs.Length; k ++)
				{
					// UVs are scaled about the texture centre (0.5,0.5): with size 0.8, UV (1,1)
					// becomes (0.9,0.9), so the rim image looks bigger.
					UVs[ k ] -= new Vector2(0.5f,0.5f);
					UVs[ k ] *= carPhysics.rearRimSize;
					UVs[ k ] += new Vector2(0.5f,0.5f);
				}

				M.uv = UVs;
			}
			else
			{
				//Front Wheel:
				SpawnedTires[ i ].transform.localPosition = new Vector3(side * (carPhysics.frontWheelWidth * 0.5f), 0, 0);
				SpawnedTires[ i ].transform.localScale = new Vector3(carPhysics.frontWheelWidth, carPhysics.frontWheelDiameter, carPhysics.frontWheelDiameter);

				//Making sure that the car is sitting properly on the ground
				Vector3 p = transform.InverseTransformPoint(wheels[ i ].position);
				
				p.y = carPhysics.frontWheelDiameter / 2;


				//Manipulating wheel position
				wheels[ i ].position = transform.TransformPoint(p);


				Mesh M = SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshFilter>().mesh;
				Vector2[] UVs = OriginalUVs.Clone() as Vector2[];

				for(int k = 0; k < UVs.Length; k ++)
				{
					UVs[ k ] -= new Vector2(0.5f,0.5f);
					UVs[ k ] *= carPhysics.frontRimSize;
					UVs[ k ] += new Vector2(0.5f,0.5f);
				}

				M.uv = UVs;
			}

			Transform Brakes = Instantiate(GraphicsManager.instance.CarBrakes).transform;
			Brakes.parent = wheels[ i ];
			Brakes.localRotation = Quaternion.identity;
			// The brakes sit 0.1 inward from the wheel pivot, on the same side the tyre is pushed
			// to.
			Brakes.localPosition = new Vector3(side * 0.1f, 0, 0);
		}
	}
}
