/*
 * Callback types for menus: a supplier of view lists and a handler for menu info.
 */
using System.Collections.Generic;

public delegate List<ArborMenuViewInfo> DelegateListArborMenuViewInfoNoParam();
public delegate void VoidDelegateArborMenuInfoParam(ArborMenuInfo info);
