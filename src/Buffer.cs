/// <summary>
/// Ring buffer that keeps the newest Size items, with Put overwriting the oldest once full; Get
/// counts from oldest and GetLast from newest. Example: size 3 after a,b,c,d holds d,b,c with
/// position 1, so Get(0) is b and Last is d.
/// </summary>
public class Buffer<T> {
	T[] buffer;
	int position;
	int count;
	public int Size {get{return buffer.Length;}}
	public int Count {get{return count;}}
	public T Last {get { return GetLast(0);}}

	public Buffer(int size) {
		buffer = new T[size];
	}

	public void Put(T item) {
		// Adjust count
		if (count < Size)
			count++;

		// Put
		buffer[position] = item;
		position++;

		if (position >= Size)
			position = 0;
	}

	public T Get(int index) {
		return buffer[count < Size ? index : (position + index) % Size]; 
	}

	public void Clear() {
		count = 0;
		position = 0;
	}

	public T GetLast(int index) {
		return buffer[count < Size ? count - index - 1 : Repeat(position - index -1)]; 
	}
	int Repeat(int index){
		if (index < 0)
			return index + Size;
		return index % Size;
	}
}
