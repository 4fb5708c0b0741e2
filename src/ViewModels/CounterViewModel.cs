/*
 * Wraps one cycle counter number for the counter list; equality and hash code both use only
 * Counter, so two instances with the same number count as equal.
 */
using System;

namespace DordeRo.ViewModels
{
    public class CounterViewModel : IEquatable<CounterViewModel>
    {
        public CounterViewModel(uint counter)
        {
            Counter = counter;
        }

        public uint Counter { get; }

        public bool Equals(CounterViewModel other)
        {
            return other != null && other.Counter == Counter;
        }

        public override bool Equals(object obj) => Equals(obj as CounterViewModel);

        public override int GetHashCode() => Counter.GetHashCode();
    }
}
