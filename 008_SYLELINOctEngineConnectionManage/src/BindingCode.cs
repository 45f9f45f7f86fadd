/*
 * Names the binding kinds; None is first, so it is the default (0).
 */
using System;

namespace SYLELIN.OctEngine.ConnectionManager
{
    [Serializable]
    public enum BindingCode
    {
        None,
        NamedPipes,
        Tcp,
        Basic,
        WSHttp,
    }
}
