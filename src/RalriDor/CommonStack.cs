/*
 * Array-backed generic stack that doubles its array when full. top indexes the highest occupied
 * slot and is -1 when the stack is empty, so Count is top + 1. Top, Peek and Pop return default(T)
 * on an empty stack instead of throwing, and Peek also writes a console message.
 */
using System;
using System.Collections.Generic;

namespace RalriDor
{
    public class Stack<T>
    {
        int maxsize;//定义栈的大小   
        T[] data;//保存栈的数据   
        int top = -1;//栈顶指针

        /// <summary>  
        /// 构造一个空栈  
        /// </summary>  
        /// <param name="size"></param>  
        public Stack(int size)
        {
            data = new T[size];
            maxsize = size;
            top = -1;
        }

        /// <summary>  
        /// 求栈的长度  
        /// </summary>  
        /// <returns></returns>  
        public int Count()
        {
            return top + 1;//返回的是栈顶指针加一  
        }

        /// <summary>  
        /// 清空一个栈  
        /// </summary>  
        public void Clear()
        {
            // Resets each used slot to default(T), so the array no longer references the cleared
            // items.
            while (top != -1)
            {
                data[top] = default(T);
                top--;
            }
        }

        /// <summary>  
        /// 判断栈是否为空  
        /// </summary>  
        /// <returns></returns>  
        public bool IsEmpty()
        {
            return top == -1;
        }

        /// <summary>  
        /// 入栈  
        /// </summary>  
        /// <param name="item"></param>  
        public void Push(T item)
        {
            if (IsFull())
            {
                // A stack built with size 4 copies its four items into an 8-slot array before the
                // fifth push lands at index 4.
                T[] d = new T[maxsize * 2];
                for (int i = 0; i < maxsize; i++)
                {
                    d[i] = data[i];
                }
                data = d;
                maxsize = maxsize * 2;
            }
            data[++top] = item;
        }

        /// <summary>  
        /// 返回栈顶的元素，栈顶指针不变  
        /// </summary>  
        /// <returns></returns>  
        public T Top()
        {
            // Behaves like Peek, minus the console message.
            if (this.IsEmpty())
                return default(T);
            else
                return data[top];
        }

        /// <summary>  
        /// 出栈  
        /// </summary>  
        /// <returns></returns>  
        public T Pop()
        {
            T item;
            item = default(T);
            if (IsEmpty())
                return item;
            else
            {
                // Only top moves down; the popped value stays in its slot until it is overwritten
                // or cleared.
                item = data[top--];
                return item;
            }
        }


        /// <summary>  
        /// 取栈顶元素  
        /// </summary>  
        /// <returns></returns>  
        public T Peek()
        {
            if (IsEmpty())
            {
                Console.WriteLine("Stack is empty!");
                return default(T);
            }
            else
            {
                return data[top];
            }

        }

        public bool IsFull()
        {
            return (top == maxsize - 1);
        }

        //访问数组元素  
        public T GetItem(int i)
        {
            // Indexes from the bottom: 0 is the first pushed item and top is the latest. The
            // assert requires 0 ≤ i ≤ top.
            HDebug.Assert(i > -1 && i <= top, "Stack Index Error");
            return data[i];
        }
    }
}
