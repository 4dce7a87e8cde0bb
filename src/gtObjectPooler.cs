/*
 * Keeps a reusable set of copies of one prefab so callers can take an idle copy instead of
 * instantiating a new one. Pooled objects are created inactive, and whether a copy is free is
 * judged only by its active flag, so the caller marks a copy as taken by activating it and gives
 * it back by deactivating it.
 */
using UnityEngine;
using System.Collections.Generic;

public class gtObjectPooler
{
	List<GameObject> pooledObjects;
	GameObject poolObject;

	bool canGrow;
	bool keepBetweenScenes;

	/// <summary>
	/// With lazy left true nothing is created here; copies are made one at a time by
	/// GetPooledObject as they are needed.
	/// </summary>
	public gtObjectPooler(int capacity, GameObject poolObject, bool canGrow = true, bool lazy = true, bool keep = false)
	{
		this.poolObject			= poolObject;
		this.canGrow			= canGrow;
		this.keepBetweenScenes	= keep;
				
		pooledObjects = new List<GameObject>(capacity);

        if( !lazy )
		{
			for(int i = 0; i < (capacity + 1); ++i)
			{
				CreateNewPooledObject();
			}
		}
	}

	public int Capacity
	{
		get
		{
			return pooledObjects.Capacity;
		}
	}

	public List<GameObject> PooledObjects
	{
		get
		{
			return pooledObjects;
		}
	}

	/// <summary>
	/// The copy comes back still inactive, so a caller that does not activate it will get the same
	/// copy again on the next call.
	/// </summary>
	public GameObject GetPooledObject()
	{
		for(int i = 0; i < pooledObjects.Count; ++i)
		{
			if(!pooledObjects[i].activeSelf)
			{
				return pooledObjects[i];
			}
		}

		// List capacity grows on its own as items are added, so once Count reaches it only canGrow
		// lets a new copy be made; otherwise null is returned.
		if(pooledObjects.Count < pooledObjects.Capacity || canGrow)
		{
			return CreateNewPooledObject();
		}

		return null;
	}

	/// <summary>
	/// Counts activeInHierarchy while GetPooledObject tests activeSelf, so a copy that is active
	/// but sits under an inactive parent is neither counted here nor handed out.
	/// </summary>
	public int ObjectsInUse()
	{
		int count = 0;

		for(int i = 0; i < pooledObjects.Count; ++i)
		{
			if(pooledObjects[i].activeInHierarchy)
			{
				++count;
			}
		}

		return count;
	}

	public List<GameObject> GetObjectsInUse()
	{
		List<GameObject> objs = new List<GameObject>();

		for(int i = 0; i < pooledObjects.Count; ++i)
		{
			if(pooledObjects[i].activeInHierarchy)
			{
				objs.Add(pooledObjects[i]);
			}
		}

		return objs;
	}

	GameObject CreateNewPooledObject()
	{
		GameObject newObject = GameObject.Instantiate(poolObject) as GameObject;

		if(keepBetweenScenes)
		{
			GameObject.DontDestroyOnLoad(newObject);
		}

		// Deactivated before it is added, so a copy made by GetPooledObject is idle until the
		// caller activates it.
		newObject.SetActive(false);
		pooledObjects.Add(newObject);

		return newObject;
	}
}
