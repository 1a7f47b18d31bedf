/*
 * A serializable holder for one scripted demo command's keywords.
 */
using System;

[Serializable]
public class DemoCommand
{
	public Keyword[] keywords;
}
