/*
 * Routes serialization through events. Serialize raises SerializeEvent so handlers can update
 * serializedData, then returns that field. Deserialize passes its string to DeserializeEvent
 * handlers. With no handlers, Serialize returns serializedData unchanged.
 */
using UnityEngine;

public class SerializedObject : MonoBehaviour
{
	public event SerializeEventHandler SerializeEvent;
	public delegate void SerializeEventHandler(object sender);
	
	public event DeserializeEventHandler DeserializeEvent;
	public delegate void DeserializeEventHandler(object sender, string args);

	public string serializedData = string.Empty;
	
	public void Deserialize(string dataString)
	{
		if (DeserializeEvent != null)
		{
			DeserializeEvent(this, dataString);
		}
	}
	
	public string Serialize()
	{
		if (SerializeEvent != null)
		{
			SerializeEvent(this);
		}
		return serializedData;
	}
}
