/*
 * Measures elapsed wall-clock milliseconds since construction or the last Start call, and checks
 * that time against either a limit passed in or one stored by Start(double).
 */
using System;
using System.Runtime.CompilerServices;

namespace Utility {
   public class TimeOutMS {
      DateTime _timeOutTimer = DateTime.Now;
      /// <summary>
      /// Stays 0 until Start(double) runs, so HasTimedOut returns true as soon as any time has
      /// elapsed.
      /// </summary>
      double _timeOutMS;
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public void Start() {
         _timeOutTimer = DateTime.Now;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public void Start(double timeOutMS) {
         _timeOutMS = timeOutMS;
         _timeOutTimer = DateTime.Now;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public bool TimePassedMS(int ms) {
         if(DateTime.Now.Subtract(_timeOutTimer).TotalMilliseconds > ms) { return true; }
         return false;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public bool HasTimedOut() {
         // Strictly greater: with a 500 ms limit, exactly 500 ms elapsed is not yet timed out.
         if(DateTime.Now.Subtract(_timeOutTimer).TotalMilliseconds > _timeOutMS) { return true; }
         return false;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public decimal TimePassedMS() {
         return ((decimal)DateTime.Now.Subtract(_timeOutTimer).TotalMilliseconds);
      }
   }
}
