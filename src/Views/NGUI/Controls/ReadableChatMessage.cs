/*
 * A CommandBinding subclass that adds no members of its own.
 */
using Assets.Views.Base.Common.Bindings.Core;

namespace Assets.Views.NGUI.Controls
{
    public class ReadableChatMessage : CommandBinding
    {
    }
}
