/*
 * Declares concrete serializable subclasses of the generic MonoDictionary, each fixing one key and
 * value type pair, such as strings to particle systems.
 */
using UnityEngine;
using System;


[Serializable]
public class AbilityParticleSystemDictionary : MonoDictionary<CompanionAbilityController.Element, ParticleSystem> { }

[Serializable]
public class IntParticleSystemDictionary : MonoDictionary<int, ParticleSystem> { }

[Serializable]
public class StringIntDictionary : MonoDictionary<string, int> { }

[Serializable]
public class StringGameObjectDictionary : MonoDictionary<string, GameObject> { }

[Serializable]
public class StringParticleSystemDictionary : MonoDictionary<string, ParticleSystem> { }
