/*
 * Gives a car body its own deformable copy of its mesh. Initialize clones the shared mesh, records
 * the rest pose, and groups vertices that share a position and nearly the same normal. Impact
 * pushes nearby vertices along a local-space force with a distance falloff and only flags the mesh
 * dirty. LateUpdate then caps each vertex's offset from rest, uploads the vertices and rebuilds
 * normals once per frame, however many impacts arrived. Fix resets the dents for good, while
 * TempFix and RevertTempFix only swap what the mesh shows and leave the working arrays alone.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarDeformation : MonoBehaviour {
	private Vector3[] DefaultVerts;
	Vector3[] verts;
	Vector3[] normals;
	Vector3[] DefaultNormals;
	/// <summary>
	/// Groups of vertex indices that Initialize judged to be one point split into copies; the first
	/// index in each group is the lowest and stands in for the whole group's displacement.
	/// </summary>
	List<List<int> > SharedVerts=new List<List<int> >();
	Mesh mesh;
	Transform m_transform;

	/// <summary>
	/// False while Impact has changed verts and LateUpdate has not yet uploaded them; starts true
	/// so nothing is rebuilt before the first impact.
	/// </summary>
	private bool meshUpdated=true;

	public const float StrengthConstant=300;
	public const float MaxDeformation=0.125f;
	/// <summary>
	/// Square of MaxDeformation (0.125 × 0.125), so LateUpdate can compare squared lengths without
	/// a square root.
	/// </summary>
	public const float MaxSqrDeformation=0.015625f;
	public const float distanceMultiplier=6;
	public const float normalConstant=0.00012207031f;

	public void Initialize(){
		MeshFilter MF=GetComponent<MeshFilter>();

		if(!MF){
			Destroy(this);
			return;
		}

		if(!MF.sharedMesh){
			Destroy(this);
			return;
		}

		mesh=new Mesh();
		mesh.vertices=MF.sharedMesh.vertices;
		mesh.uv=MF.sharedMesh.uv;
		mesh.uv2=MF.sharedMesh.uv2;
		mesh.normals=MF.sharedMesh.normals;

		if(MF.sharedMesh.subMeshCount>1){
			mesh.subMeshCount=MF.sharedMesh.subMeshCount; 
			
			for(int i=0;i<MF.sharedMesh.subMeshCount;i++){
				mesh.SetTriangles(MF.sharedMesh.GetTriangles(i),i);
			}
		}
		else{
			mesh.triangles=MF.sharedMesh.triangles;
		}

		// Pointing the filter at the copy makes every later vertex write affect this renderer only
		// and leaves the asset mesh untouched; OnDestroy frees the copy.
		MF.sharedMesh=mesh;

		// Reading Mesh.vertices returns a new array, so DefaultVerts and verts are separate
		// buffers and Impact never alters the rest pose.
		DefaultVerts=MF.sharedMesh.vertices; 
		verts=mesh.vertices;
		normals=mesh.normals;
		mesh.MarkDynamic();

      	m_transform=transform;

		List<Vector3> Temp=new List<Vector3>(MF.sharedMesh.normals);

		List<int> TempInt=new List<int>();

		for(int i=0;i<Temp.Count;i++){
			List<int> New=new List<int>();
			// An index already claimed by an earlier group is skipped, so each vertex ends up in
			// exactly one group.
			if(TempInt.Contains(i)){
				continue;
			}
			New.Add(i);

			for(int t=Temp.Count-1;t>i;t--){
				if(TempInt.Contains(t)){
					continue;
				}
				// Two vertices join a group only if their normals nearly agree (dot at least 0.98)
				// and every axis differs by no more than 0.0001, so hard edges with split normals
				// stay separate groups.
				if(Vector3.Dot(Temp[i],Temp[t])<0.98f){
					continue;
				}
				Vector3 tempDiference= verts[i]-verts[t];
				if(tempDiference.x>0.0001f||tempDiference.x<-0.0001f){
					continue;
				}
				if(tempDiference.y>0.0001f||tempDiference.y<-0.0001f){
					continue;
				}
				if(tempDiference.z>0.0001f||tempDiference.z<-0.0001f){
					continue;
				}
				New.Add(t);
				TempInt.Add(t);
			}
			SharedVerts.Add(New);
			New=null;
		}

		TempInt=null;
		    
		DefaultNormals=mesh.normals;

	}
     
	private void RecalculateNormals(){

		mesh.RecalculateNormals();
		normals=mesh.normals;
		    
		for(int i=0; i<SharedVerts.Count;i++){
			// Only the group's first vertex is measured; normalConstant is about 0.000122, so a
			// squared offset at or below it restores the rest normals for the whole group.
			float Difference=(verts[SharedVerts[i][0]]-DefaultVerts[SharedVerts[i][0]]).sqrMagnitude;
			Difference-=normalConstant;// get rid of floating point Imprecision
			if(Difference<=0){
				for(int t=0;t<SharedVerts[i].Count;t++){
					normals[SharedVerts[i][t]]=DefaultNormals[SharedVerts[i][t]];
				}
				continue;
			}
			// Summing the recalculated normals of every copy gives the group one shared direction,
			// so shading stays continuous across the split vertices.
			Vector3 TempNormal=Vector3.zero;
			for(int t=0;t<SharedVerts[i].Count;t++){
				TempNormal+=normals[SharedVerts[i][t]];
			}
			TempNormal.Normalize();
			// Example: a squared offset of 0.000183 leaves Difference 0.000061, which scales to
			// 0.5 and blends halfway from the rest normal; a squared offset of about 0.000244 or
			// more gives the full averaged normal.
			Difference/=normalConstant;
			Difference=Mathf.Clamp01(Difference);
			TempNormal=Vector3.Lerp(DefaultNormals[SharedVerts[i][0]],TempNormal,Difference);

			for(int t=0;t<SharedVerts[i].Count;t++){
				normals[SharedVerts[i][t]]=TempNormal;
			}
		}

		mesh.normals=normals;
	}

	void OnDestroy(){
		if(mesh){
			DestroyImmediate(mesh);
		}
	}

	/// <summary>
	/// reverts all the verticles to its original place
	/// </summary>
	public void Fix(){
		if(!mesh){
			return;
		}
		mesh.vertices=DefaultVerts;
		mesh.normals=DefaultNormals;
		// Re-reading from the mesh gives verts and normals fresh copies, so later impacts don't
		// write into DefaultVerts.
		verts=mesh.vertices;
		normals=mesh.normals;
	}

	/// <summary>
	/// reverts all the verticles to its original place but not the private variable
	/// </summary>
	public void TempFix(){
		if(!mesh){
			return;
		}
		// Only the mesh changes; verts and normals keep the damage so RevertTempFix can put it
		// back. A LateUpdate after a new Impact uploads verts again.
		mesh.vertices=DefaultVerts;
		mesh.normals=DefaultNormals;
	}

	/// <summary>
	/// reverts to damaged position;
	/// </summary>
	public void RevertTempFix(){
		if(!mesh){
			return;
		}
		mesh.vertices=verts;
		mesh.normals=normals;
	}

	/// <summary>
	/// applies the Deformation effect to the current Object
	/// </summary>
	public void Impact(Vector3 position,Vector3 forceVector,float forceVectorMagnitude){
		// world to local conversion
		position=m_transform.InverseTransformPoint(position);
		forceVector=m_transform.InverseTransformVector(forceVector);

		//clamping the force vector magnitude
		forceVectorMagnitude/=StrengthConstant;
		// Example: a magnitude of 150 becomes 0.5; anything at or above 300 becomes 1.
		forceVectorMagnitude=Mathf.Clamp01(forceVectorMagnitude);

		for(int ii=0; ii<verts.Length; ii++){
			//applying the deformation
			verts[ii]+=forceVector*forceVectorMagnitude*Mathf.Lerp(1,0,((position-verts[ii]).sqrMagnitude)*distanceMultiplier/forceVectorMagnitude);
		}
		meshUpdated=false;
	}

	/// <summary>
	/// Recalculats the normals and verticles 
	/// Has some optimisation...only triggers if the Damage script updates 
	/// </summary>
	private void LateUpdate(){
		if(meshUpdated){
			return;
		}
		// Clamps the verticles to its max Deformation just to shield 
		// it from too much deformation
		for(int ii=0; ii<verts.Length; ii++){
			Vector3 clampingVector= verts[ii]-DefaultVerts[ii];
         
			// Offsets longer than 0.125 are cut back to that length in the same direction, so
			// repeated impacts can't push any vertex further than this from rest.
			if(clampingVector.sqrMagnitude> MaxSqrDeformation){
				clampingVector.Normalize();
				clampingVector*=MaxDeformation;

				verts[ii]=clampingVector+DefaultVerts[ii];
			}
		}
		// Vertices are uploaded before RecalculateNormals because it rebuilds normals from the
		// mesh's current positions.
		mesh.vertices=verts;
		RecalculateNormals();
		meshUpdated=true;
	}
}
