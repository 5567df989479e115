// Stand-in for the UnityScript runtime: the scripts import its namespaces and use nothing of them.
namespace UnityScript.Lang { }
