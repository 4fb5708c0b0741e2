/*
 * Flags enum: each condition has its own bit, so they combine. For example, BoardTemp | Pressure
 * is 9, and NoError means no bits are set.
 */
using System;

namespace DordeRo.ToolInterface;

[Flags]
public enum Clearance
{
    NoError = 0,
    BoardTemp = 1 << 0,
    BatteryTemp = 1 << 1,
    McuTemp = 1 << 2,
    Pressure = 1 << 3,
    BatteryId = 1 << 4,
    BatteryUndervoltage = 1 << 5,
    InvalidDeviceVariant = 1 << 6,
    FirmwareError = 1 << 7,
    Internal11V = 1 << 8,
    ServiceMode = 1 << 9,
    MissingMotor = 1 << 10,
    BatteryOvervoltage = 1 << 11,
    Internal3V3 = 1 << 12
}
