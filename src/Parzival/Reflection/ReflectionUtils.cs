/*
 * Caches reflection lookups so that repeated calls skip the work of searching types. GetMemberInfo
 * stores, for each type and member name, the first member found across public, non-public,
 * instance and static members. JsonUtilityFromJsonByType finds JsonUtility's generic FromJson
 * method once and builds and caches one typed version per target type. That lets WebServiceManager
 * parse a response into a type known only at run time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Pellabex.Parzival.Reflection
{
  public static class ReflectionUtils
  {
    private static readonly
      Dictionary<Type, Dictionary<string, MemberInfo>> memberInfoMap =
        new Dictionary<Type, Dictionary<string, MemberInfo>>();

    private const string TypeFullNameTemplate =
      "{0}, {1}, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null";

    private static readonly
      Dictionary<Type, MethodInfo> JsonUtilityFromJsonGenericMethodInfoMap =
        new Dictionary<Type, MethodInfo>();

    private const string FromJsonMethodName = "FromJson";

    private static MethodInfo jsonUtilityFromJsonMethodInfo;

    public static MemberInfo GetMemberInfo(Type type, string memberName)
    {
      // Only an empty name is rejected here.
      if (type == null || memberName == string.Empty) return null;

      Dictionary<string, MemberInfo> typeMemberMap = null;

      if (memberInfoMap.ContainsKey(type))
      {
        typeMemberMap = memberInfoMap[type];

        if (typeMemberMap.ContainsKey(memberName))
          return typeMemberMap[memberName];
      }

      MemberInfo[] result = type.GetMember(memberName, MemberTypes.All,
        BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public |
        BindingFlags.NonPublic);

      // A name that is not found is not cached, so each repeated miss searches the type again.
      if (result == null || result.Length <= 0)
        return null;

      if (typeMemberMap == null)
      {
        typeMemberMap = new Dictionary<string, MemberInfo>();
        memberInfoMap[type] = typeMemberMap;
      }

      // For overloaded methods only the first match is kept, and later lookups return that same
      // one.
      return typeMemberMap[memberName] = result[0];
    }

    public static object JsonUtilityFromJsonByType(Type type, string data)
    {
      if (jsonUtilityFromJsonMethodInfo == null)
      {
        // Only the generic FromJson is wanted, since the closed versions below return the
        // requested type directly.
        jsonUtilityFromJsonMethodInfo = Array.Find(
          typeof(JsonUtility).GetMethods(BindingFlags.Static | BindingFlags.Public),
          m => m.Name == FromJsonMethodName && m.IsGenericMethodDefinition);
      }

      if (!JsonUtilityFromJsonGenericMethodInfoMap.ContainsKey(type))
      {
        JsonUtilityFromJsonGenericMethodInfoMap[type] =
          jsonUtilityFromJsonMethodInfo.MakeGenericMethod(type);
      }

      // The method is static, so the target is null. The data string is the single argument, and
      // the result comes back boxed as object.
      return JsonUtilityFromJsonGenericMethodInfoMap[type].Invoke(null, new object[] { data });
    }
  }
}
