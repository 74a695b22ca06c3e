/*
 * Computes three string similarity measures, edit distance, longest common substring length and
 * longest common subsequence length, each by dynamic programming over a two-dimensional table. All
 * three share one jagged table held by the instance, which ResizeArray grows before each
 * calculation, so table memory is reused across calls. Null or empty input returns early, before
 * the table is touched.
 */
using System;
using System.Linq;

namespace DravoNia.Utility
{
    /// <summary>
    /// 比较两个字符串相似度相关算法实现，一共实现了3种算法，主要是算法思想的学习和理解
    /// </summary>
    public class StringDistance
    {
        /// <summary>
        /// 描述：字符串相似度算法：
        ///编辑距离，又称Levenshtein距离（或ED）,是指两个字符串之间，由一个转换成另一个所需的最少编辑操作次数。
        ///许可的编辑操作包括将一个字符替换成另一个字符，插入一个字符，删除一个字符。 
        ///编辑距离求的是最少编辑次数，这是一个动态规划问题。
        /// </summary>
        /// <param name="str1"></param>
        /// <param name="str2"></param>
        /// <returns></returns>
        public int LevenshteinDistance(string str1,string str2)
        {
            // When either string is null or empty, the result is the other string's length,
            // because each of its characters must be inserted. ("", "abc") gives 3, and two nulls
            // give 0.
            if(string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
                return (str1 ?? "").Length + (str2 ?? "").Length;

            //以空间换时间
            int M1 = str1.Length + 1, M2 = str2.Length + 1;

            // The extra row and column stand for the empty prefix, so cell [i][j] holds the
            // distance between the first i characters of str1 and the first j characters of str2.
            ResizeArray(M1, M2);

            for (int i = 0; i < M1; i++)
                arr[i][0] = i;//第一列异步：即str2空串 转为下标i的str1长度 需要删除i个字符
            for (int i = 0; i < M2; i++)
                arr[0][i] = i;//第一行异步：即空串转为str1下标对应长度的str2

            // 动态规划求出第M1+1行M2+1列的结果（考虑为第M1行M2列的结果，因为前面加了空串而已）
            for (int i = 1; i < M1 ; i++)
            {
                char c1 = str1[i - 1];
                // arrI is the previous row and arrC is the row being filled, so each cell reads
                // only cells above it or to its left, and those are already written.
                int[] arrI = arr[i - 1], arrC = arr[i];

                for (int j = 1; j < M2 ; j++)
                {
                    char c2 = str2[j - 1];
                    // Tracing "ab" against "ac": row 'a' becomes 1,0,1, and row 'b' becomes 2,1,1,
                    // so the result is 1, a single substitution.
                    if (c1 == c2)
                        arrC[j] = arrI[j-1];
                    else
                    {
                        //编辑的法则：选取下面三种编辑操作的较小值（+2代表两种编辑操作都加上）
                        //1.A操作：插入： 可以是基于arr[i-1][j]的再插入操作进行  即(arr[i][j-1]+1)
                        //2.B操作：删除： 可以是基于arr[i][j-1]的再删除操作进行  即(arr[i-1][j]+1)
                        //3.C操作：替换： //可以是基于arr[i-1][j-1]的再替换操作进行 即(arr[i-1][j-1]+1)
                        arrC[j] = Math.Min(Math.Min(arrI[j] + 1, arrC[j - 1] + 1), arrI[j - 1] + 1);
                    }
                }
            }

            return arr[M1-1][M2-1];
        }

        /// <summary>
        /// 描述：对匹配或者连续的字符进行统计来测量最长匹配连续字串的长度
        /// 不要求对应字符串的位置一样，例如： i "ab,cd562" 和 j "ab758!"
        /// 最长匹配字串是"ab" 长度是2
        /// </summary>
        /// <param name="str1"></param>
        /// <param name="str2"></param>
        /// <returns></returns>
        public int LongestCommonSubstring(string str1, string str2)
        {
            if (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
                return 0;
            // This table has no padding row, so the first row and first column are handled by the
            // i == 0 || j == 0 branch below.
            ResizeArray(str1.Length, str2.Length);

            int maxLen = 0;
            for (int i = 0; i < str1.Length; i++)
            {
                for (int j = 0; j < str2.Length; j++)
                {
                    if (str1[i] != str2[j])
                        arr[i][j] = 0;
                    else
                    {
                        // Cell [i][j] is the length of the common run ending at str1[i] and
                        // str2[j]. For "xab" and "ab", [1][0] is 1 and [2][1] becomes 1 + 1 = 2,
                        // which is the maximum.
                        if (i == 0 || j == 0)
                            arr[i][j] = 1;
                        else
                            arr[i][j] = 1 + arr[i - 1][j - 1];
                        if (arr[i][j] > maxLen)
                            maxLen = arr[i][j];
                    }
                }
            }
            return maxLen;
        }

        /// <summary>
        /// 描述：两个给定序列的LCS并不唯一 并不要求是连续相同的子序列，例如str1 "aebc" 和str2 "aabc" 共同长度公共子序列是3 即"abc"
        /// </summary>
        /// <param name="str1"></param>
        /// <param name="str2"></param>
        /// <returns></returns>
        public int LongestCommonSubsequence(string str1, string str2)
        {
            if (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
                return 0;

            //以空间换时间
            int M1 = str1.Length + 1, M2 = str2.Length + 1;

            ResizeArray(M1, M2);

            for (int i = 0; i < M1; i++)
                arr[i][0] = 0;
            for (int i = 0; i < M2; i++)
                arr[0][i] = 0;

            // 动态规划求出第M1+1行M2+1列的结果（考虑为第M1行M2列的结果，因为前面加了空串而已）
            for (int i = 1; i < M1; i++)
            {
                for (int j = 1; j < M2; j++)
                {
                    //表格中斜对角线移动
                    if (str1[i - 1] == str2[j - 1])
                        arr[i][j] = arr[i - 1][j - 1]+1;//对角线的值 和 斜对角线左上方的值有关 为斜对角线左上方的值加1
                    else
                    {

                        // On a tie the value from above is taken, and both values are equal, so
                        // the length does not change. For "ab" and "ba" the last cell is 1.
                        if (arr[i][j-1] > arr[i - 1][j])
                            arr[i][j] = arr[i][j-1];//对角线左面的值 等于 和表格中它左边的值相等
                        else
                            arr[i][j] = arr[i-1][j];//对角线上方的值 等于 和表格中它上方的值相等
                    }
                }
            }

            return arr[M1 - 1][M2 - 1];
        }

        /// <summary>
        /// The table is grown but never cleared, so each method writes every cell before reading it
        /// and ignores stale values outside its region.
        /// </summary>
        private int[][] arr = null;

        private void ResizeArray(int M1,int M2)
        {
            // A new table uses exactly the requested sizes, so a 10 by 3 table asked for 5 by 8
            // becomes 5 by 8. When both sizes fit, the larger old table is kept.
            if (arr == null || M1 > arr.Length || M2 > arr[0].Length)
            {
                arr = new int[M1][];

                for (int i = 0; i < M1; i++)
                    arr[i] = new int[M2];
            }
        }
    }
}
