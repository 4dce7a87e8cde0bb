/*
 * Fixed-size pool of T instances, all created up front in the units array. Free units form a list
 * linked through next. Reserve moves the head free unit to the front of the alive list, so the
 * alive list runs from the newest reservation to the oldest, and endUnit is the oldest. Release,
 * the iteration methods and GetRandom find units by walking the alive list and comparing
 * references, so each call takes time in proportion to Count. Released values are reused as they
 * are unless a cleanup callback resets them.
 */
using UnityEngine;

namespace pellaNo.Collections
{
	/// <summary>
	/// Works by value: a null currentValue means the iterator stands before the first item. Worked
	/// case with alive list A, B: Next gives A, then B, then null, and the next call gives A again.
	/// </summary>
	public class gtPoolIterator<T> where T : class, new()
	{
		public gtPoolIterator(gtPool<T> parent) 
		{
			this.parent = parent;
		}
		
		public bool HasNext()
		{
			return parent.IterationHasNext(currentValue);
		}
		
		public T Next()
		{
			currentValue = parent.IterationNext(currentValue);
			return currentValue;
		}

		/// <summary>
		/// Starting from null, Prev gives the head (the newest item), not the tail.
		/// </summary>
		public T Prev()
		{
			currentValue = parent.IterationPrevious(currentValue);
			return currentValue;
		}
		
		/// <summary>
		/// Changes the iterator in place and returns the same instance.
		/// </summary>
		public static gtPoolIterator<T> operator ++ (gtPoolIterator<T> iter)
		{
			iter.currentValue = iter.parent.IterationNext(iter.currentValue);
			return iter;
		}
		
		public static gtPoolIterator<T> operator -- (gtPoolIterator<T> iter)
		{
			iter.currentValue = iter.parent.IterationPrevious(iter.currentValue);
			return iter;
		}
		
		gtPool<T> parent;
		T currentValue;
	}
	
	public class gtPool<T> where T : class, new()
	{
		/// <summary>
		/// Any value the callback returns is ignored by the pool.
		/// </summary>
		public delegate bool gtPoolIterationCb(T pItem, object pUserData);
		
		public class gtPoolUnit
		{
			public gtPoolUnit()
			{
				value = new T();
			}	
			
			public T value;
			public gtPoolUnit next;
			public gtPoolUnit prev;
			public bool isValid;
		}
		
		/// <summary>
		/// deadPool heads the free list, alivePool heads the in-use list (newest first), and
		/// endUnit is the oldest reserved unit.
		/// </summary>
		gtPoolUnit	deadPool;
		gtPoolUnit	alivePool;
		gtPoolUnit	endUnit;
		gtPoolUnit[]units;
		
		int count = 0;
		
		/// <summary>
		/// A size of 0 makes units[0] throw IndexOutOfRangeException.
		/// </summary>
		public gtPool(int size)
		{
			units 		= new gtPoolUnit[size];
			Populate();
			
			deadPool 	= units[0];
			alivePool 	= null;
			endUnit		= null;
			count		= 0;
		}
		
		public int Count
		{
			get { return count; }
		}
		
		public int Size
		{
			get { return (units != null) ? units.Length : 0; }
		}
		
		/// <summary>
		/// If units are still reserved it logs BadData, but it clears the pool anyway.
		/// </summary>
		public void Destroy()
		{
			if(alivePool != null)
			{
				gtLogger.LogError("collections", gtErrorCode.BadData);
			}
			
			deadPool 	= null;
			units 		= null;
		}
		

		public bool CanReserve()
		{
			return deadPool != null;
		}
		
		/// <summary>
		/// Throws OutOfMemoryException when no free unit is left; call CanReserve first to avoid
		/// this.
		/// </summary>
		public T Reserve()
		{	
			if(deadPool == null)
			{
				throw new System.OutOfMemoryException();
			}
			
			gtPoolUnit reserved = deadPool;
			deadPool 			= deadPool.next;
			
			reserved.prev 		= null;
			reserved.next		= alivePool;
			if(alivePool != null)
			{
				alivePool.prev	= reserved;
			}
			
			alivePool 			= reserved;
			
			// endUnit is set only when the alive list was empty, so the first unit reserved stays
			// the tail until it is released.
			if(endUnit == null) 
			{
				endUnit			= reserved;
			}
		
			++count;
			reserved.isValid = true;
			
			return reserved.value;
		}
		
		public T Reserve(out T val)
		{
			T reserved = Reserve();
			val = reserved;
			return reserved;
		}
		
		/// <summary>
		/// The callback sees each value before its unit is unlinked. temp saves next before it is
		/// overwritten with the free-list link.
		/// </summary>
		public void ReleaseAll(gtPoolIterationCb cleanupCb, object userData)
		{
			gtPoolUnit temp;
			for(gtPoolUnit iter = alivePool; iter != null; iter = temp)
			{
				if(cleanupCb != null)
				{
					cleanupCb(iter.value, userData);
				}
				
				temp 		= iter.next;
				iter.next 	= deadPool;
				deadPool	= iter;
				iter.isValid = false;
			}
			
			alivePool = null;
			endUnit = null;
			count = 0;
		}
		
		public void ReleaseAll()
		{
			ReleaseAll(null, null);
		}
		
		public void Release(T value)
		{
			Release(null, value);
		}
		
		/// <summary>
		/// A value that is not in the alive list, such as one already released, only logs BadHandle
		/// and leaves the pool unchanged.
		/// </summary>
		public void Release(gtPoolIterationCb cleanupCb, T value)
		{
			gtPoolUnit unit = GetPoolUnitFromValue(value);
			if(unit == null) 
			{
				gtLogger.LogError("collections", gtErrorCode.BadHandle);
				return;
			}
			
			if(cleanupCb != null) 
			{
				cleanupCb(unit.value, null);
			}
			
			// endUnit moves back before the unlink because unit.prev is still valid at this point.
			if(unit == endUnit)
			{
				endUnit = endUnit.prev;
			}
			
			gtPoolUnit prev = unit.prev;
			gtPoolUnit next = unit.next;
			if(prev != null) 
			{
				prev.next = next;
				if(next != null) 
				{
					next.prev = prev;
				}
			}
			else 
			{
				alivePool = next;
				if(next != null) 
				{
					next.prev = null;
				}
			}
			
			// prev is left as it was; Reserve resets it to null when the unit is reused.
			unit.isValid 	= false;
			
			unit.next 		= deadPool;
			deadPool		= unit;
			
			--count;
		}
		
		public T GetEnd()
		{
			return (endUnit == null) ? ((T)null) : endUnit.value;
		}
		
		public gtPoolIterator<T> GetIterator()
		{
			return new gtPoolIterator<T>(this);
		}
		
		/// <summary>
		/// A value that is not currently reserved has no unit, so the lookup returns null and
		/// unit.next throws NullReferenceException; the same happens in IterationNext and
		/// IterationPrevious.
		/// </summary>
		public bool IterationHasNext(T last)
		{
			if(last == null) 
			{
				return alivePool != null;
			}
			
			gtPoolUnit unit = GetPoolUnitFromValue(last);
			return unit.next != null;
		}
		
		public T IterationNext(T last)
		{
			if(last == null) 
			{
				return (alivePool == null) ? null : alivePool.value;
			}
			
			gtPoolUnit unit = GetPoolUnitFromValue(last);
			return (unit.next != null) ? (unit.next.value) : null;
		}

		public T IterationPrevious(T last)
		{
			if(last == null) 
			{
				return (alivePool == null) ? null : alivePool.value;
			}
			
			gtPoolUnit unit = GetPoolUnitFromValue(last);
			return (unit.prev != null) ? (unit.prev.value) : null;
		}

		public T GetRandom()
		{
			if(alivePool == null)
			{
				return null;
			}

			gtPoolUnit unit = alivePool;
			// The int form of Range excludes the upper bound, so target is in 0..count-1. For
			// example, with count 3 and target 2, the loop steps twice and returns the oldest
			// item.
			int target = UnityEngine.Random.Range(0, count);
			for(int i = 0; i < target; ++i)
			{
				unit = unit.next;
				
				if(unit == null)
				{
					return null;
				}
			}

			return unit.value;
		}
		
		/// <summary>
		/// == compares references because T is constrained to class, so only the exact instance
		/// returned by Reserve is found.
		/// </summary>
		gtPoolUnit GetPoolUnitFromValue(T value)
		{
			if(alivePool != null) 
			{
				gtPoolUnit unit = alivePool;
				for(int i = 0; i < count; ++i) 
				{
					if(unit.value == value) 
					{
						return unit;
					}
					
					unit = unit.next;
					if(unit == null)
					{
						break;
					}
				}
			}
			
			return null;
		}	
		
		/// <summary>
		/// Builds from the last unit down so that units[i+1] already exists when it is linked,
		/// leaving units[0] as the head of a chain through all units.
		/// </summary>
		void Populate()
		{
			for(int i = units.Length - 1; i >= 0; --i)
			{
				units[i] = new gtPoolUnit();
				
				if(i < units.Length - 1) 
				{
					units[i].next = units[i+1];
				}
				else
				{
					units[i].next = null;
				}
			}
		}
	}
}
