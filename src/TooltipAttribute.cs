/*
 * Field attribute that stores a text string; as a PropertyAttribute, an editor property drawer can
 * read it.
 */
using UnityEngine;

public class TooltipAttribute : PropertyAttribute {
	public readonly string text;

	public TooltipAttribute( string text ) {
		this.text = text;
	}
}
