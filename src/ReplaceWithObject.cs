/*
 * In Awake, instantiates m_Object, or the Resources asset named Name when none is set, at this
 * object's pose and parents it here.
 */
using UnityEngine;

public class ReplaceWithObject : MonoBehaviour
{
	public string Name;
	public GameObject m_Object;
	void Awake()
	{
		if(m_Object)
		{
			Transform T = Instantiate(m_Object, transform.position, transform.rotation).transform;
			T.parent = transform;
		}
		else
		{
			Transform T = ((GameObject)Instantiate(Resources.Load(Name), transform.position,transform.rotation)).transform;
			T.parent = transform;
		}
	}
}
