/*
 * Holds the JScript engine that leapmsgs uses, via the INeedEngine get/set pair.
 */
using System;
using Microsoft.JScript;
using Microsoft.JScript.Vsa;

[Serializable]
public partial class leapmsgs : INeedEngine
{
	/// <summary>
	/// Skipped by serialization, so it is null after deserializing until SetEngine is called.
	/// </summary>
	[NonSerialized]
	private VsaEngine engine;

	public VsaEngine GetEngine()
	{
		return engine;
	}

	public void SetEngine(VsaEngine engine)
	{
		this.engine = engine;
	}
}
