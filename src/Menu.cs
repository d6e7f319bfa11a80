/*
 * Base menu whose empty virtual Update and Draw hooks subclasses override.
 */
using UnityEngine;

public class Menu
{
	public virtual void Update()
	{
	}

	public virtual void Draw()
	{
	}
}
