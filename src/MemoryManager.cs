/*
 * Keeps one instance, which does two jobs. It loads queued scene names additively one at a time,
 * holding each scene's activation until loading reaches 0.9 and one further second of unscaled
 * time passes. Once a second it ticks a counter, and on roughly every sixth tick, or when
 * forceClearMemory is set, it saves PersistentWorld and starts Resources.UnloadUnusedAssets. The
 * unload is skipped while CanUnload is false, while Chunk.canLoad is false, or while an earlier
 * unload is still running.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
public class MemoryManager : MonoBehaviour
{
	public static AsyncOperation UnloadingAssets;
	public static MemoryManager instance;

	private int counter;
	public static bool forceClearMemory;
	List<string> SceneQueue = new List<string>();
	public static bool CanUnload = true;
	void Awake()
	{
		if(instance == null)
		{
			instance = this;
		}
		else
		{
			Destroy(this);
			return;
		}

		// The first ClearMemory call comes after 1 s, then one follows every 1 s.
		InvokeRepeating("ClearMemory", 1f, 1f);
		Application.backgroundLoadingPriority = ThreadPriority.Low;
	}
	AsyncOperation sceneLoad;
	float sceneTime;
	public void ClearQueue()
	{
		SceneQueue.Clear();
	}
	public void AddSceneToQueue(string sceneName)
	{
		SceneQueue.Add(sceneName);
	}
	void OnLevelWasLoaded(int level)
	{
		// Any level other than the gameplay one drops queued scenes that have not started loading.
		if(level != SpawnPlayer.GameplayID)
		{
			ClearQueue();
		}
	}

	void Update()
	{
		if(sceneLoad == null)
		{
			if(SceneQueue.Count == 0)
			{
				return;
			}
			sceneTime = 0f;
			sceneLoad = SceneManager.LoadSceneAsync(SceneQueue[0],LoadSceneMode.Additive);
			SceneQueue.RemoveAt(0);
			sceneLoad.allowSceneActivation = false;
		}
		else
		{
			// With activation held back, Unity reports progress 0.9 once loading is finished, so
			// the one-second hold only starts counting then.
			if(sceneLoad.progress >= 0.9f)
			{
				sceneTime += Time.unscaledDeltaTime;
			}
			if(sceneTime > 1f)
			{
				sceneLoad.allowSceneActivation = true;
			}
			if(sceneLoad.isDone)
			{
				sceneLoad = null;
			}
		}
	}
	void ClearMemory()
	{
		counter++;
		// The counter must exceed 5, so the sixth call qualifies. An early return leaves the
		// counter unreset, so the next second tries again, while the force flag has already been
		// cleared.
		if(counter > 5 || forceClearMemory)
		{
			forceClearMemory = false;
			if(!CanUnload)
			{
				return;
			}
			if(!Chunk.canLoad)
			{
				return;
			}
			if(UnloadingAssets != null && !UnloadingAssets.isDone)
			{
				return;
			}
			PersistentWorld.Save ();
			
			counter = 0;
			UnloadingAssets = Resources.UnloadUnusedAssets();
		}
	}
}
