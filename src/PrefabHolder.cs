using UnityEngine;
using UnityEngine.UI;
using PelnoLor.Core;
using System.Collections.Generic;
using System;


public class PrefabHolder : MonoBehaviour, IInitializable
{
	public bool IsRoot;

	/// <summary>
	/// All prefabs that need a instantiation.
	/// </summary>
	public GameObject[] Prefabs;

	/// <summary>
	/// If the children added after instantiation stay active.
	/// </summary>
	public bool ActivateChildren = true;

	/// <summary>
	/// The childcount of the prefab holder before it actually instantiates.
	/// </summary>
	private int initialChildCount = -1;

	/// <summary>
	/// Dictionary that makes us able to go back to prefabs that are already instantiated
	/// when trying to instantiate them again.
	/// </summary>
	private Dictionary<int, GameObject> instantiated = new Dictionary<int, GameObject>();

	public bool CanBeInitialized { get; private set; }

	public bool IsInitialized { get; private set; }

	public bool IsInstantiated { get; private set; }

	public void EnableInitialisation()
	{
	}

	public void Initialize()
	{
		if (this.initialChildCount == -1)
			this.initialChildCount = this.transform.childCount;

		if (IsInitialized) 
			return;

		IsInitialized = true;
		try
		{
			bool prefabHolderInitialized = true; 
			for (int i = 0; i < Prefabs.Length; i++)
			{
				var prefab = Prefabs[i];
				GameObject clone;

				if (prefab != null)
				{
					if (this.instantiated.ContainsKey(i))
					{
						clone = this.instantiated[i];
					}
					else
					{
						clone = GameObject.Instantiate(prefab);
						if (clone != null)
						{
							clone.name = prefab.name;
							clone.transform.SetParent(this.transform, false);
							clone.transform.SetAsLastSibling();
							clone.transform.localScale = Vector3.one;
							this.instantiated.Add(i, clone);
						}
					}

					var prefabHolder = clone.GetComponent<PrefabHolder>();
					if (prefabHolder != null)
					{
						prefabHolder.Initialize();
						this.IsInitialized &= prefabHolder.IsInitialized;
						prefabHolderInitialized &= prefabHolder.IsInitialized;
					}
				}
				else
				{ 
					throw new Exception("The prefab you want to instantiate is null!" + this);
				}
			}

			if (!prefabHolderInitialized)
			{
				throw new Exception("Hello World!");
			}

			IsInstantiated = this.instantiated.Count == Prefabs.Length;

			//once everything is instantiated, enable and initialize the own behaviours
			if (prefabHolderInitialized && IsInstantiated)
			{
				foreach (Behaviour behaviour in this.GetComponents<Behaviour>())
				{
					behaviour.enabled = true;
					if (behaviour is IInitializable)
					{
						((IInitializable)behaviour).Initialize();
						if (!((IInitializable)behaviour).IsInitialized)
						{
							throw new Exception("IInitializeable need to be initialized! " + behaviour);
						}
					}

					if (behaviour is Animator)
					{
						((Animator)behaviour).Rebind();
					}
				}

				for (int i = 0; i < this.transform.childCount; i++)
				{
					if (this.initialChildCount <= i)
					{
						bool tempActive = this.transform.GetChild(i).gameObject.activeSelf;
						this.transform.GetChild(i).gameObject.SetActive(true);
						if (!ActivateChildren)
						{
							this.transform.GetChild(i).gameObject.SetActive(tempActive);
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Exception in " + this + "\n" + e);
			this.IsInitialized = false;
		}
	}
}
