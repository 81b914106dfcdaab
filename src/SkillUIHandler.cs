/*
 * Button whose unique name is the skill ID it carries.
 */
using UnityEngine;

public class SkillUIHandler : UIHandler
{
	public string skillID;

	public override string GetUniqueName ()
	{
		return skillID;
	}
}
