/*
 * Saves and restores pooled sticker objects attached anywhere under a game object, storing them as
 * XML text in PlayerPrefs under a key the caller chooses. SaveStickers walks the hierarchy and
 * writes each PooledGameObject's name, local transform and parent name. LoadStickers parses that
 * text, takes a fresh object from the scene pool named after each sticker, and re-parents it by
 * searching the hierarchy for the saved parent name. Both methods make the root's Rigidbody
 * kinematic and zero its world position and rotation while they work, then restore them. An empty
 * string under the key means no stickers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;
using System.Xml;
using System.Xml.Linq;
using System.IO;


public static class Sticker
{
	/// <summary>
	/// Gates the trace logs below; error logs and a few plain logs print regardless.
	/// </summary>
	private static bool showDebug = false;

	/// <summary>
	/// Returns every PooledGameObject in the hierarchy to its pool at any depth, including the root
	/// itself if it carries one.
	/// </summary>
	public static void RemoveAllStickers(GameObject gameObject)
	{
		List<PooledGameObject> removeList = new List<PooledGameObject>();
		RemoveStickersRecursive(gameObject, removeList);

		foreach (PooledGameObject child in removeList) // If we don't do this, the pool could get messed up while the foreach('s iterator) are trying to move through the children and make sure they exist
		{
			child.gameObject.GetComponent<PooledGameObject>().ReturnToPool();
		}
	}

	/// <summary>
	/// The walk is post-order: children are added before their parent, so for a sticker carrying
	/// another sticker the inner one is listed first.
	/// </summary>
	private static void RemoveStickersRecursive(GameObject gameObject, List<PooledGameObject> removeList)
	{
		foreach (Transform child in gameObject.transform)
		{
			RemoveStickersRecursive(child.gameObject, removeList);
		}

		PooledGameObject stickerCheck = gameObject.GetComponent<PooledGameObject>();
		if (stickerCheck) // The actual return to pool call is being done outside this recursive func 'cause we don't want Pools being altered while a foreach is iterating over the "children" object references
		{
			removeList.Add(stickerCheck);
		}
	}

	/// <summary>
	/// Writing the empty string makes the next LoadStickers with this key return at once without
	/// touching the object.
	/// </summary>
	public static void ClearStickerFile(string stickerFile)
	{
		if (showDebug)
			Debug.Log("STICKER: ClearStickerFile");

		PlayerPrefs.SetString(stickerFile, string.Empty);
	}

	/// <summary>
	/// Walks descendants depth first and appends one sticker element per PooledGameObject below
	/// transform. The transform itself is not tested, so the root passed in by SaveStickers is
	/// never saved. Returns true if a sticker exists at any depth, e.g. a plain child whose
	/// grandchild is a sticker still yields true.
	/// </summary>
	private static bool SaveStickersRecursive(XmlDocument xmlDoc, XmlNode stickerListNode, Transform transform)
	{
		bool atLeastOneSticker = false;
		foreach (Transform child in transform)
		{
			if (SaveStickersRecursive(xmlDoc, stickerListNode, child))
				atLeastOneSticker = true;

			if (child.gameObject.GetComponent<PooledGameObject>())
			{
				atLeastOneSticker = true;

				// Stores position, scale and Euler rotation relative to the immediate parent, plus
				// that parent's name; LoadStickers reads the elements by name, so their order does
				// not matter.
				XmlNode stickerNode = xmlDoc.CreateNode("element", "sticker", string.Empty);
				string parentName = child.parent.name;
				XmlNode nameNode = xmlDoc.CreateNode("element", "name", string.Empty);
				// Unity appends "(Clone)" to instantiated objects; stripping it gives the base
				// name that LoadStickers turns into a pool lookup, e.g. "Mud(Clone)" is saved as
				// "Mud" and loaded from the object "MudPool".
				nameNode.InnerText = child.gameObject.name.Replace("(Clone)", string.Empty);
				stickerNode.AppendChild(nameNode);
				XmlNode positionNode = XmlFileManager.GetNodeFromVector3(xmlDoc, "position", child.localPosition);
				stickerNode.AppendChild(positionNode);
				XmlNode scaleNode = XmlFileManager.GetNodeFromVector3(xmlDoc, "scale", child.localScale);
				stickerNode.AppendChild(scaleNode);
				XmlNode rotationNode = XmlFileManager.GetNodeFromVector3(xmlDoc, "rotation", child.localEulerAngles);
				stickerNode.AppendChild(rotationNode);
				XmlNode parentNode = xmlDoc.CreateNode("element", "parent", string.Empty);
				// Only the parent's name is kept, so two objects with the same name can't be told
				// apart on load; FindTransform takes the first match.
				parentNode.InnerText = parentName;
				stickerNode.AppendChild(parentNode);

				stickerListNode.AppendChild(stickerNode);
			}
		}


		return atLeastOneSticker;
	}

	public static void SaveStickers(GameObject gameObject, string stickerFile)
	{
		if (showDebug)
			Debug.Log("STICKER: SaveStickers BEGIN");

		XmlDocument xmlDoc = new XmlDocument();

		XmlNode stickerListNode = xmlDoc.CreateNode("element", "stickerlist", string.Empty);


		// We need to stop calculating physics and temporarily set the gameobject's rotation and position to zero
		// Tweens in progress do not setState, but the gameobject can get knocked around a little bit by player hitting it, etc.
		gameObject.GetComponent<Rigidbody>().isKinematic = true;
		Vector3 currentEulers = gameObject.transform.eulerAngles;
		Vector3 currentLocation = gameObject.transform.position;
		gameObject.transform.eulerAngles = Vector3.zero;
		gameObject.transform.position = Vector3.zero;

		bool atLeastOneSticker = SaveStickersRecursive(xmlDoc, stickerListNode, gameObject.transform);

		// The stickerlist element becomes the document root only after it is filled, and the whole
		// document's OuterXml is what gets stored.
		xmlDoc.AppendChild(stickerListNode);

		if (atLeastOneSticker)
		{
			if (showDebug)
				Debug.Log("STICKER Save - writing file");

			PlayerPrefs.SetString(stickerFile, xmlDoc.OuterXml);
		}
		else
		{
			if (showDebug)
				Debug.Log("STICKER Save - no stickers - writing empty file");

			PlayerPrefs.SetString(stickerFile, string.Empty);
		}

		// The root was set to zero rotation above, so a non-zero value here is logged as an error,
		// but the original rotation is restored either way.
		if (gameObject.transform.eulerAngles.magnitude != 0)
			Debug.LogError("SaveStickers ERROR: gameobject has rotated while loading! " + gameObject.name + ":" + gameObject.transform.eulerAngles.ToString());

		// The pose is restored before physics is switched back on, so the body resumes from where
		// it was.
		gameObject.transform.eulerAngles = currentEulers;
		gameObject.transform.position = currentLocation;
		gameObject.GetComponent<Rigidbody>().isKinematic = false;

		if (showDebug)
			Debug.Log("STICKER: SaveStickers END");
	}

	/// <summary>
	/// Depth-first search that checks each child subtree before the node itself and returns null if
	/// nothing matches. If a child and its own child are both named "Door", the grandchild wins.
	/// The root's name is compared only after every descendant fails.
	/// </summary>
	private static Transform FindTransform(GameObject gameObject, string parentName)
	{
		Transform result = null;

		foreach (Transform child in gameObject.transform)
		{
			result = FindTransform(child.gameObject, parentName);

			if (result != null)
				return (result);
		}

		if ((result == null) && (gameObject.name == parentName))
			result = gameObject.transform;


		return (result);
	}

	/// <summary>
	/// Adds the saved stickers to gameObject without removing existing ones, so loading twice
	/// without RemoveAllStickers doubles them.
	/// </summary>
	public static void LoadStickers(GameObject gameObject, string stickerFile)
	{
		if (showDebug)
			Debug.Log("STICKER: LoadStickers BEGIN");

		string stickerXmlString = PlayerPrefs.GetString(stickerFile);

		// A missing key also lands here, since PlayerPrefs.GetString returns an empty string by
		// default.
		if (stickerXmlString == string.Empty)
		{
			if (showDebug)
				Debug.Log("\nSTICKER: LoadStickers END - empty file");

			return;
		}

		if (showDebug)
			Debug.Log("\n-----BEGIN STICKER FILE -----\nstickerXmlString\n-----END STICKER FILE -----");

		using (StringReader reader = new StringReader(stickerXmlString))
		{
			XDocument doc = new XDocument();
			doc = XDocument.Load(reader);
			// Finds sticker elements at any depth in the stored document.
			IEnumerable<XElement> allStickerNodes = doc.Descendants("sticker");
			if (allStickerNodes == null)
			{
				Debug.Log("Sticker file contains no stickers");
				return;
			}

			// We need to stop calculating physics and temporarily set the gameobject's rotation and position to zero
			// Tweens in progress do not setState, but the gameobject can get knocked around a little bit by player hitting it, etc.
			gameObject.GetComponent<Rigidbody>().isKinematic = true;
			Vector3 currentLocation = gameObject.transform.position;
			Vector3 currentEulers = gameObject.transform.eulerAngles;
			gameObject.transform.position = Vector3.zero;
			gameObject.transform.eulerAngles = Vector3.zero;

			foreach (XElement parentNode in allStickerNodes)
			{
				if (showDebug)
					Debug.Log("\tNODE: " + parentNode.Name + ":" + parentNode.Value);

				// Defaults for missing elements: no name skips the sticker, no parent keeps the
				// root, and no scale leaves it at zero size.
				string stickerName = string.Empty;
				Vector3 position = Vector3.zero;
				Vector3 scale = Vector3.zero;
				Vector3 rotation = Vector3.zero;
				Transform parentTransform = gameObject.transform;

				IEnumerable<XElement> children = parentNode.Descendants();
				foreach (XElement node in children)
				{
					if (showDebug)
						Debug.Log("\t\tCHILDNODE: " + node.Name + ":" + node.Value);

					// If an element name repeats inside one sticker, the last value read wins.
					if (node.Name == "name")
						stickerName = node.Value;
					else if (node.Name == "position")
						position = XmlFileManager.GetVector3FromNode(node);
					else if (node.Name == "scale")
						scale = XmlFileManager.GetVector3FromNode(node);
					else if (node.Name == "rotation")
						rotation = XmlFileManager.GetVector3FromNode(node);
					else if (node.Name == "parent")
					{
						string parentName = node.Value;
						// The search starts at the root, so any object in the hierarchy can match,
						// the root included; an unknown name falls back to the root.
						parentTransform = FindTransform(gameObject, parentName);

						if (parentTransform == null)
							parentTransform = gameObject.transform;
					}
					else if (node.Name != "sticker")
						Debug.Log("Unrecognized sticker child: " + node.Name + " - " + node.Value);
				}

				if (stickerName != string.Empty)
				{
					// Pools are looked up by scene object name, "<sticker name>Pool";
					// GameObject.Find returns only active objects, so an inactive pool counts as
					// missing.
					GameObject stickerPoolObject = GameObject.Find(stickerName + "Pool");
					GameObjectPool pool = null;
					if (stickerPoolObject)
						pool = stickerPoolObject.GetComponent<GameObjectPool>();

					if (pool == null)
					{
						Debug.LogError("Vehicle: unable to find sticker pool '" + stickerName + "Pool'");
					}
					else
					{
						// The parent is set before the local values, so they are applied relative
						// to the saved parent, just as SaveStickers read them.
						GameObject go = pool.GetNextObject();
						go.transform.parent = parentTransform;
						go.transform.localPosition = position;
						go.transform.localEulerAngles = rotation;
						go.transform.localScale = scale;
					}
				}
			}

			// Position is restored before the check; only rotation is compared against zero.
			gameObject.transform.position = currentLocation;
			if (gameObject.transform.eulerAngles.magnitude != 0)
				Debug.LogError("LoadStickers ERROR: gameobject has rotated while loading! " + gameObject.name + ":" + gameObject.transform.eulerAngles.ToString());

			gameObject.transform.eulerAngles = currentEulers;
			gameObject.GetComponent<Rigidbody>().isKinematic = false;

			if (showDebug)
				Debug.Log("STICKER: LoadStickers END");
		}
	}

	/// <summary>
	/// Counts PooledGameObjects in the whole hierarchy, root included, e.g. two stickers on the
	/// root, one of which carries a third, returns 3.
	/// </summary>
	public static int GetStickerCount(GameObject gameObject)
	{
		int numStickers = 0;
		foreach (Transform child in gameObject.transform)
		{
			numStickers += GetStickerCount(child.gameObject);
		}

		if (gameObject.GetComponent<PooledGameObject>())
			numStickers++;

		return (numStickers);
	}
}
