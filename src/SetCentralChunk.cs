/*
 * In Start, calls loadChunks when Async is set, or forceSetCenter otherwise, on each registered
 * Chunk whose ZoneID equals zoneID.
 */
using UnityEngine;

public class SetCentralChunk : MonoBehaviour
{
	public Chunk.zoneID zoneID;
	public bool Async;
	// Use this for initialization
	void Start ()
	{
		if(Async)
		{
			for(int i = 0; i < Chunk.Chunks.Count; i++)
			{
				if(Chunk.Chunks[i].ZoneID == zoneID)
				{
					Chunk.Chunks[i].loadChunks();
				}
			}
		}
		else
		{
			for(int i = 0; i < Chunk.Chunks.Count; i++)
			{
				if(Chunk.Chunks[i].ZoneID == zoneID)
				{
					Chunk.Chunks[i].forceSetCenter();
				}
			}
		}
	}
}
