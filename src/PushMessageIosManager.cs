/*
 * Adds no behaviour on iOS, so every PushMessageBase hook stays a no-op.
 */
using UnityEngine;

using App.Commands;

public class PushMessageIosManager : App.Flow.PushMessageBase
{
}
