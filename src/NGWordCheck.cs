/*
 * Sorts a user-entered string into one result: empty, whitespace only, made only of ignored
 * characters, containing a blocked word, or accepted. The checks run in that order and the first
 * match returns. The blocked words come from the Lua function "getNGWord" as one comma-separated
 * string. Matching compares whole tokens without regard to case, so a blocked word inside a longer
 * token passes.
 */
using System;

public class NGWordCheck
{
    public enum Result
    {
        SUSCCESSFUL,	// 成功
        IS_EMPTY_TEXT, 	// 文字列が空であるため失敗
        IS_SPACE_ONLY, 	// 空白文字列のため失敗
        IS_NUMBER_ONLY,	// 数字のみのため失敗
        IS_NGWORD     	// NGワードのため失敗
    }
    
    
    public static NGWordCheck.Result CheckWords(string inputText)
    {
        object[] result = PLLuaManager.GetInstance().CallFunction("getNGWord");
        string ngWords = ABGLuaManager.LuaToCSharpStringConverter(result[0].ToString());
        string[] ngWordList = ngWords.Split(',');
        if (string.IsNullOrEmpty(inputText))
        {
            UnityEngine.Debug.Log("NGWord Check : Is enmty");
            return NGWordCheck.Result.IS_EMPTY_TEXT;
        }
        string trimmedText = inputText.Trim();
        if (string.IsNullOrEmpty(trimmedText))
        {
            UnityEngine.Debug.Log("NGWord Check : Is enmty");
            return NGWordCheck.Result.IS_SPACE_ONLY;
        }
        // Half-width and full-width spaces, hyphen, long vowel mark and digits are listed here;
        // removing them all shows whether any other character is present.
        char[] ignoredChars = new char[]
        {
            ' ',
            '-',
            '0',
            '1',
            '2',
            '3',
            '4',
            '5',
            '6',
            '7',
            '8',
            '9',
            '　',
            'ー',
            '１',
            '２',
            '３',
            '４',
            '５',
            '６',
            '７',
            '８',
            '９'
        };
        string digitsStripped = string.Copy(trimmedText);
        for (int i = 0; i < ignoredChars.Length; i++)
        {
            digitsStripped = digitsStripped.Replace(ignoredChars[i].ToString(), string.Empty);
        }
        // For example, "12-34" has every character removed, leaves length 0 and returns
        // IS_NUMBER_ONLY.
        if (digitsStripped.Length == 0)
        {
            return NGWordCheck.Result.IS_NUMBER_ONLY;
        }
        // Tokens come from the trimmed original, not the stripped copy, so digits stay in words;
        // for example, "foo、bar" splits into "foo" and "bar".
        string[] tokens = trimmedText.Split(new char[]
        {
            ' ',
            ',',
            '.',
            ':',
            '\t',
            '　',
            '、',
            '。',
            '．',
            '，'
        }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < tokens.Length; i++)
        {
            for (int j = 0; j < ngWordList.Length; j++)
            {
                // Both sides are upper-cased, so "Bad" matches the list entry "bad".
                if (tokens[i].ToUpper() == ngWordList[j].ToUpper())
                {
                    return NGWordCheck.Result.IS_NGWORD;
                }
            }
        }
        return NGWordCheck.Result.SUSCCESSFUL;
    }
}
