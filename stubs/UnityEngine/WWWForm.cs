// Stand-in for Unity's WWWForm: builds a url-encoded body, or a multipart one once binary data is added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		sealed class Part
		{
			public string name;
			public byte[] data;
			public string fileName;
			public string mimeType;
		}

		readonly List<Part> mParts = new List<Part>();
		readonly string mBoundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N");
		bool mMultipart;

		public void AddField(string fieldName, string value)
		{
			// A null value is sent as an empty string in this stub; in Unity, encoding a null
			// value throws ArgumentNullException.
			mParts.Add(new Part { name = fieldName, data = Encoding.UTF8.GetBytes(value ?? string.Empty), mimeType = "text/plain; charset=\"utf-8\"" });
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			mMultipart = true;
			mParts.Add(new Part { name = fieldName, data = contents ?? new byte[0], fileName = fileName ?? "file.dat", mimeType = mimeType ?? "application/octet-stream" });
		}

		public Hashtable headers
		{
			get
			{
				Hashtable h = new Hashtable();
				h["Content-Type"] = mMultipart ? "multipart/form-data; boundary=\"" + mBoundary + "\"" : "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				MemoryStream body = new MemoryStream();
				if (!mMultipart) {
					for (int i = 0; i < mParts.Count; i++) {
						if (i > 0) body.WriteByte((byte)'&');
						Write(body, WebUtility.UrlEncode(mParts[i].name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(mParts[i].data)));
					}
					return body.ToArray();
				}
				foreach (Part p in mParts) {
					Write(body, "--" + mBoundary + "\r\n");
					string disposition = "Content-Disposition: form-data; name=\"" + p.name + "\"";
					if (p.fileName != null) disposition += "; filename=\"" + p.fileName + "\"";
					Write(body, disposition + "\r\n");
					Write(body, "Content-Type: " + p.mimeType + "\r\n\r\n");
					body.Write(p.data, 0, p.data.Length);
					Write(body, "\r\n");
				}
				Write(body, "--" + mBoundary + "--\r\n");
				return body.ToArray();
			}
		}

		static void Write(Stream s, string text)
		{
			byte[] b = Encoding.UTF8.GetBytes(text);
			s.Write(b, 0, b.Length);
		}
	}
}
