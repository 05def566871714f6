/*
 * Represents a string of stones as a Group of points. CreateStrn grows it from a point list by
 * repeatedly taking any point adjacent to what it already holds. The adjacency and distance
 * helpers compare it with single points or with other strings. Distances are minima over the
 * members, with 100 returned when nothing is compared.
 */
using System;

namespace BelsaVo.Dortatix.Wq
{
    /// <summary>
    /// 棋串。
    /// </summary>
    public class Strn : Group
    {
        /// <summary>
        /// Copies the points and the St value into a new string; the points are added one by one,
        /// so the clone has its own collection.
        /// </summary>
        public Strn Clone( )
        {
            var c = new Strn( );
            foreach( var item in this )
                c.Add( item );
            c.St = St;
            return c;
        }

        /// <summary>
        /// 使用曼哈顿距离来判断。
        /// </summary>
        public bool IsNearBy( XY xy )
        {
            // A member counts as near when it equals one of xy's Dir4 points.
            foreach( var item in this )
            {
                foreach( var dir in xy.Dir4 )
                {
                    if( dir == item )
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 使用曼哈顿距离来判断。
        /// </summary>
        public bool IsNearBy( Strn s )
        {
            foreach( var item in s )
            {
                if( IsNearBy( item ) )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 添加一个棋串
        /// </summary>
        public void AddStrn( Strn s )
        {
            Gbl.Assert( this != s ); // 禁止自加
            foreach( var item in s )
                Add( item );
        }

        public int DistanceFrom( XY xy )
        {
            // Starts at 100, so an empty string reports 100.
            var minDistance = 100;
            foreach( var item in this )
            {
                var distance = xy.Distance( item );
                if( distance < minDistance )
                    minDistance = distance;
            }
            return minDistance;
        }

        public int DistanceFrom( Strn s )
        {
            var minDistance = 100;
            foreach( var item in s )
            {
                var distance = DistanceFrom( item );
                if( distance < minDistance )
                    minDistance = distance;
            }
            return minDistance;
        }

        /// <summary>
        /// 一笔点生成棋串（同颜色的为一串）
        /// </summary>
        /// <param name="gPoints"></param>
        public void CreateStrn( Group gPoints )
        {
            // Requires at least one point. Points moved into the string are removed from gPoints,
            // so the caller's group keeps only the points that were not reached.
            Gbl.Assert( gPoints.Count > 0 );
            Add( gPoints[0] );
            gPoints.RemoveAt( 0 );
            St = gPoints.St;

            var num = 0;
            while( num < gPoints.Count )
            {
                // 搜索与本棋串邻近的同颜色棋
                if( !IsNearBy( gPoints[num] ) )
                {
                    num++;
                    continue;
                }
                // 将棋放入棋串
                Add( gPoints[num] );
                gPoints.RemoveAt( num );
                // Restarts the scan after each addition, because the new stone can make an earlier
                // skipped point adjacent: with the string holding A and the list [C, B], where B
                // touches A and C touches only B, C is skipped, B joins, and on the rescan C
                // joins.
                num = 0;
            }
        }
    }
}
