/*
 * Subclass of Civilian that declares no members of its own.
 */
using UnityEngine;

public class Shopper : Civilian
{

}
