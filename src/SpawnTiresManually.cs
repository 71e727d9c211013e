/*
 * On Awake, builds tire and brake models under each wheel transform, sizes them and lifts each
 * wheel to rest one radius above this object's origin. Wheels behind the mean local z are treated
 * as rear. With a CarPhysics object assigned, missing sizes and the material come from it, rear
 * wheels can use a blurred model, and wheel track is widened from its wheel positions. Without
 * one, the inspector values are used as they are. Each rim's UVs are scaled from a UV set shared
 * by all instances, and each caliper is detached so it can hold its orientation.
 */
using UnityEngine;

public class SpawnTiresManually : MonoBehaviour  
{
	public Transform [] wheels;
	
	public float TrackWidth;
	
	public Material WheelMat;

	public bool blurRearWheels;

	public float rearWheelDiameter;
	public float rearWheelWidth;
	public float rearRimSize;
	
	public float frontWheelDiameter;
	public float frontWheelWidth;
	public float frontRimSize;

    public GameObject carPhysics;

	[HideInInspector]
	public GameObject [] SpawnedTires;
	
	public static Vector2 [] OriginalUVs;

	void Awake ()
	{
		// With an empty wheels array the mean is NaN, but every loop below then does nothing.
		SpawnedTires = new GameObject[ wheels.Length ];

		float MidPoint = 0;
		
		for(int i = 0; i < wheels.Length; i ++)
		{
			MidPoint += wheels[i].localPosition.z;
		}
		
		// Mean local z of all wheels: for z values 1.3, 1.3, -1.2 and -1.2 it is 0.05, so the two
		// at -1.2 count as rear.
		MidPoint /= wheels.Length;

        
        if(carPhysics)
        {
            CarPhysics carPhys = carPhysics.GetComponent <CarPhysics>();

            // WheelMat is filled from CarPhysics only if none is assigned.
            if(WheelMat == null)WheelMat = carPhys.DefaultWheelMaterial;


            // Zero or negative sizes fall back to the CarPhysics values, so any positive inspector
            // value overrides them.
            if(rearWheelDiameter <= 0)rearWheelDiameter = carPhys.rearWheelDiameter;
            if(rearWheelWidth <= 0)rearWheelWidth = carPhys.rearWheelWidth;
            if(rearRimSize <= 0)rearRimSize = carPhys.rearRimSize;

            if(frontWheelDiameter <= 0)frontWheelDiameter = carPhys.frontWheelDiameter;
            if(frontWheelWidth <= 0)frontWheelWidth = carPhys.frontWheelWidth;
            if(frontRimSize <= 0)frontRimSize = carPhys.frontRimSize;
            
            for(int i = 0; i < wheels.Length; i ++)
            {
                // 1 for a wheel left of this object's origin, -1 for one on the right; right-side
                // tires are also turned 180 degrees about y.
                int side = transform.InverseTransformPoint(wheels[i].position).x < 0 ? 1 : -1;

                if(wheels[i].localPosition.z < MidPoint)
                {
                    //Rear Wheel:
                    if(blurRearWheels) 
                    {
                        SpawnedTires[ i ] = Instantiate(GraphicsManager.instance.BlurredWheel);
                        SpawnedTires[ i ].transform.parent = wheels[ i ];
                        SpawnedTires[ i ].transform.localEulerAngles = new Vector3(0, (side < 0 ? 180 : 0), 0);

                        // OriginalUVs is static, so the first rim mesh read by any instance
                        // supplies the base UVs for all later tires.
                        if(OriginalUVs == null)
                        {
                            OriginalUVs = SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshFilter>().sharedMesh.uv;
                        }

                        // The blurred material is loaded by name from a Resources folder: the
                        // wheel material's name with _blurred appended.
                        SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshRenderer>().sharedMaterial = Resources.Load <Material>(WheelMat.name + "_blurred");
                    }
                    else 
                    {
                        SpawnedTires[ i ] = Instantiate(GraphicsManager.instance.CarWheel);
                        SpawnedTires[ i ].transform.parent = wheels[ i ];
                        SpawnedTires[ i ].transform.localEulerAngles = new Vector3(0, (side < 0 ? 180 : 0), 0);

                        if(OriginalUVs == null)
			            {
				            OriginalUVs = SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshFilter>().sharedMesh.uv;
			            }

			            SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshRenderer>().sharedMaterial = WheelMat;
                    }

					// For each CarPhysics wheel whose parent or grandparent is not a front wheel
					// parent, this rear wheel's local x becomes that wheel's distance from centre
					// plus TrackWidth, on this wheel's side, and the last such wheel wins. With
					// side 1, x 0.8 and TrackWidth 0.05, x becomes -0.85.
					for(int k = 0; k < carPhys.wheels.Length; k ++)
					{
						bool isFrontWheel = false;

						for(int j = 0; j < carPhys.frontWheelParents.Length; j ++)
						{
							// Each CarPhysics wheel needs a parent, since its parent's parent is
							// read here.
							if(carPhys.wheels[ k ].parent == carPhys.frontWheelParents[ j ]) isFrontWheel = true;
                            if(carPhys.wheels[ k ].parent.parent == carPhys.frontWheelParents[ j ]) isFrontWheel = true;
						}

						if(!isFrontWheel)
						{
                            Vector3 localPos = wheels[ i ].localPosition;
                            localPos.x = -side * (Mathf.Abs(carPhys.wheels[ k ].localPosition.x) + TrackWidth);
							wheels[ i ].localPosition = localPos;
						}
					}

                    // The tire sits half its width out along the wheel's local x and is scaled to
                    // width on x and diameter on y and z.
                    SpawnedTires[ i ].transform.localPosition = new Vector3(side * (rearWheelWidth * 0.5f), 0, 0);
                    SpawnedTires[ i ].transform.localScale = new Vector3(rearWheelWidth, rearWheelDiameter, rearWheelDiameter);

                    //Making sure that the car is sitting properly on the ground
                    Vector3 p = transform.InverseTransformPoint(wheels[ i ].position);
                    
                    // Setting the height in this object's space to half the diameter, 0.33 for a
                    // 0.66 diameter, keeps the tire resting on the plane of this object's origin.
                    p.y = rearWheelDiameter / 2;


                    //Manipulating wheel position
                    wheels[ i ].position = transform.TransformPoint(p);


                    // MeshFilter.mesh gives this tire its own mesh copy, so its UV change does not
                    // reach other tires or the shared mesh.
                    Mesh M = SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshFilter>().mesh;
                    // Clone leaves the shared OriginalUVs array unchanged while this copy is
                    // scaled.
                    Vector2[] UVs = OriginalUVs.Clone() as Vector2[];

                    for(int k = 0; k < UVs.Length; k ++)
                    {
                        // Scales each UV about the texture centre: (1, 0.5) with rim size 0.8
                        // becomes (0.9, 0.5).
                        UVs[ k ] -= new Vector2(0.5f,0.5f);
                        UVs[ k ] *= rearRimSize;
                        UVs[ k ] += new Vector2(0.5f,0.5f);
                    }

                    M.uv = UVs;
                }
                else
                {
                    SpawnedTires[ i ] = Instantiate(GraphicsManager.instance.CarWheel);
                    SpawnedTires[ i ].transform.parent = wheels[ i ];
                    SpawnedTires[ i ].transform.localEulerAngles = new Vector3(0, (side < 0 ? 180 : 0), 0);

                    if(OriginalUVs == null)
			        {
				        OriginalUVs = SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshFilter>().sharedMesh.uv;
			        }

			        SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshRenderer>().sharedMaterial = WheelMat;


                    Vector3 localPos = wheels[ i ].localPosition;
                    // All front wheels take their track from the first front wheel parent's
                    // distance from centre, so at least one must be set.
                    localPos.x = -side * (Mathf.Abs(carPhys.frontWheelParents[ 0 ].localPosition.x) + TrackWidth);
                    wheels[ i ].localPosition = localPos;

                    //Front Wheel:
                    SpawnedTires[ i ].transform.localPosition = new Vector3(side * (frontWheelWidth * 0.5f), 0, 0);
                    SpawnedTires[ i ].transform.localScale = new Vector3(frontWheelWidth, frontWheelDiameter, frontWheelDiameter);

                    //Making sure that the car is sitting properly on the ground
                    Vector3 p = transform.InverseTransformPoint(wheels[ i ].position);
                    
                    p.y = frontWheelDiameter / 2;


                    //Manipulating wheel position
                    wheels[ i ].position = transform.TransformPoint(p);


                    Mesh M = SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshFilter>().mesh;
                    Vector2[] UVs = OriginalUVs.Clone() as Vector2[];

                    for(int k = 0; k < UVs.Length; k ++)
                    {
                        UVs[ k ] -= new Vector2(0.5f,0.5f);
                        UVs[ k ] *= frontRimSize;
                        UVs[ k ] += new Vector2(0.5f,0.5f);
                    }

                    M.uv = UVs;
                }

                Transform Brakes = Instantiate(GraphicsManager.instance.CarBrakes).transform;
			    Brakes.parent = wheels[ i ];
			    Brakes.localRotation = Quaternion.identity;
			    // Brakes sit 0.1 out on the wheel's side and need a child named Caliper.
			    Brakes.localPosition = new Vector3(side * 0.1f, 0, 0);

			    Transform Caliper = Brakes.Find("Caliper");
			    Caliper.parent = wheels[i];
			    // Moved onto the wheel itself, the caliper gets OrientCalipers, which in each
			    // LateUpdate sets its local angles to the negative of the wheel's to counter the
			    // wheel's rotation.
			    Caliper.gameObject.AddComponent <OrientCalipers>();
            }
        }
        else
        {
            // Without CarPhysics, no blurred model or track widening is applied, so sizes and
            // WheelMat must be set in the inspector.
            for(int i = 0; i < wheels.Length; i ++)
            {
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
                    SpawnedTires[ i ].transform.localPosition = new Vector3(side * (rearWheelWidth * 0.5f), 0, 0);
                    SpawnedTires[ i ].transform.localScale = new Vector3(rearWheelWidth, rearWheelDiameter, rearWheelDiameter);

                    //Making sure that the car is sitting properly on the ground
                    Vector3 p = transform.InverseTransformPoint(wheels[ i ].position);
                    
                    p.y = rearWheelDiameter / 2;


                    //Manipulating wheel position
                    wheels[ i ].position = transform.TransformPoint(p);


                    Mesh M = SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshFilter>().mesh;
                    Vector2[] UVs = OriginalUVs.Clone() as Vector2[];

                    for(int k = 0; k < UVs.Length; k ++)
                    {
                        UVs[ k ] -= new Vector2(0.5f,0.5f);
                        UVs[ k ] *= rearRimSize;
                        UVs[ k ] += new Vector2(0.5f,0.5f);
                    }

                    M.uv = UVs;
                }
                else
                {
                    //Front Wheel:
                    SpawnedTires[ i ].transform.localPosition = new Vector3(side * (frontWheelWidth * 0.5f), 0, 0);
                    SpawnedTires[ i ].transform.localScale = new Vector3(frontWheelWidth, frontWheelDiameter, frontWheelDiameter);

                    //Making sure that the car is sitting properly on the ground
                    Vector3 p = transform.InverseTransformPoint(wheels[ i ].position);
                    
                    p.y = frontWheelDiameter / 2;


                    //Manipulating wheel position
                    wheels[ i ].position = transform.TransformPoint(p);


                    Mesh M = SpawnedTires[ i ].transform.Find("Rim").GetComponent <MeshFilter>().mesh;
                    Vector2[] UVs = OriginalUVs.Clone() as Vector2[];

                    for(int k = 0; k < UVs.Length; k ++)
                    {
                        UVs[ k ] -= new Vector2(0.5f,0.5f);
                        UVs[ k ] *= frontRimSize;
                        UVs[ k ] += new Vector2(0.5f,0.5f);
                    }

                    M.uv = UVs;
                }

                Transform Brakes = Instantiate(GraphicsManager.instance.CarBrakes).transform;
			    Brakes.parent = wheels[ i ];
			    Brakes.localRotation = Quaternion.identity;
			    Brakes.localPosition = new Vector3(side * 0.1f, 0, 0);

			    Transform Caliper = Brakes.Find("Caliper");
			    Caliper.parent = wheels[i];
			    Caliper.gameObject.AddComponent <OrientCalipers>();
            }
        }
	}
}
