/*
 * Collects text and binary fields for an HTTP POST and builds a Unity WWWForm from them when
 * needed. Every Add clears the cached form, so the next read of data or headers rebuilds it.
 * Repeated reads with no Add in between reuse the same form.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NetworkParameter
{
	public NetworkParameter()
	{
		this.dict = new Dictionary<string, string[]> ();
		this.rawDict = new Dictionary<string, RawData> ();
	}

	/// <summary>
	/// A key can be added only once for each kind of field, because Dictionary.Add throws on a
	/// repeated key.
	/// </summary>
	public void Add (string key, string value)
	{
		form = null;
		this.dict.Add (key, new string[]{value});
	}

	public void Add (string key, string[] value)
	{
		form = null;
		this.dict.Add (key, value);
	}

	public void Add (string key, byte[] bytes, string fileName = null, string mimeType = null)
	{
		form = null;
		this.rawDict.Add (key, new RawData (bytes, fileName, mimeType));
	}

	public byte[] data {
		get {
			if (form == null) {
				form = GenerateForm ();
			}
			return form.data;
		}
	}

	public Hashtable headers {
		get {
			if (form == null) {
				form = GenerateForm ();
			}
			return form.headers;
		}
	}

	public bool secure {
		get {
			return isSecure;
		}
		set {
			isSecure = value;
		}
	}

	private WWWForm GenerateForm ()
	{
		WWWForm f = new WWWForm ();

		// With no text fields, a fixed name=value pair is added, so the form still has a text
		// field when only binary data, or nothing, was added.
		if (dict.Count > 0) {
			foreach (KeyValuePair<string, string[]> pair in dict) {
				foreach (string val in pair.Value) {
					// A null entry in a value array is sent as an empty field, not dropped.
					if (val == null) {
						f.AddField (pair.Key, string.Empty);
					} else {
						f.AddField (pair.Key, val);
					}
				}
			}
		} else {
			f.AddField ("name","value");
		}

		foreach (KeyValuePair<string, RawData> pair in rawDict) {
			f.AddBinaryData (pair.Key, pair.Value.bytes, pair.Value.fileName, pair.Value.mimeType);
		}
		return f;
	}

	private Dictionary<string,string[]> dict;

	private class RawData {
		public byte[] bytes;
		public string fileName;
		public string mimeType;
		public RawData (byte[] bytes, string fileName, string mimeType) {
			this.bytes = bytes;
			this.fileName = fileName;
			this.mimeType = mimeType;
		}
	}

	private Dictionary<string,RawData> rawDict;

	private WWWForm form;

	private bool isSecure;
}
