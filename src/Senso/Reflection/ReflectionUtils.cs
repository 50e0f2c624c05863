/*
 * Looks up a member of a type by name, including public, non-public, instance and static members,
 * and caches the result per type and name. Only the first match GetMember returns is kept, so
 * overloads resolve to one of them. A null type or an empty name returns null. Names that are not
 * found are not cached, so each such lookup queries the type again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Pellabex.Senso.Reflection
{
	public static class ReflectionUtils
	{
		private static MethodInfo jsonUtilityFromJsonMethodInfo;

		private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> memberInfoMap = new Dictionary<Type, Dictionary<string, MemberInfo>>();

        public static MemberInfo GetMemberInfo(Type type, string memberName)
		{
			if (type == null || memberName == string.Empty)
			{
				return null;
			}

			Dictionary<string, MemberInfo> typeMemberInfoMap = null;

			if (memberInfoMap.ContainsKey(type))
			{
				typeMemberInfoMap = memberInfoMap[type];

				if (typeMemberInfoMap.ContainsKey(memberName))
				{
					return typeMemberInfoMap[memberName];
				}

			}
			
			MemberInfo[] foundMembers =
				type.GetMember(memberName,
				               MemberTypes.All,
				               BindingFlags.Instance |
				               BindingFlags.Static |
				               BindingFlags.Public |
				               BindingFlags.NonPublic);

			if (foundMembers == null || foundMembers.Length <= 0)
			{
				return null;
			}

			// Only create this when necessary
			if (typeMemberInfoMap == null)
			{			
				typeMemberInfoMap = new Dictionary<string, MemberInfo>();	
				memberInfoMap[type] = typeMemberInfoMap;
			}
			
			return typeMemberInfoMap[memberName] = foundMembers[0];
		}
	}
}
