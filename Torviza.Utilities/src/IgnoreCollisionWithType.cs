/*
 * Turns off collisions between this object's colliders and any collider whose object carries a
 * component of a type named in the Inspector. The type is resolved once in Awake, and each contact
 * is checked when a collision begins.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Torviza.Utilities
{
	public class IgnoreCollisionWithType : MonoBehaviour
	{
		[SerializeField]
		string typeName;
		
		[SerializeField]
		bool ignoreStaticCollidersOnly = false;

		Type ignoreType;


		void Awake ()
		{
			ignoreType = FindType(typeName);
			if (ignoreType == null)
			{			
				throw new Exception("IgnoreCollisionWithType.cs attempted to cache type '" + typeName + "', but no such type exists.");
			}
		}

		static Type FindType(string qualifiedTypeName)
		{
			// A name that is not assembly-qualified is only found here if it is in the calling
			// assembly or the core library, so every loaded assembly is searched next.
			Type t = Type.GetType(qualifiedTypeName);

			if (t != null)
			{
				return t;
			}
			
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				t = a.GetType(qualifiedTypeName);

				if (t != null)
				{
					return t;
				}
			}

			return null;
		}

		void OnCollisionEnter(Collision collision)
		{
			if (ignoreType == null)
			{
				return;
			}		
			
			ContactPoint[] cinfo = collision.contacts;
			foreach (ContactPoint c in cinfo)
			{
				if (c.otherCollider.GetComponent(ignoreType) != null)
				{
					// With the static-only option on, matching non-static objects keep colliding.
					if (!ignoreStaticCollidersOnly || c.otherCollider.gameObject.isStatic)
					{
						Physics.IgnoreCollision(c.thisCollider, c.otherCollider, true);
					}
				}
			}
		}
	}
}
