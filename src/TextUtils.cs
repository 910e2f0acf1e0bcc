/*
 * Replaces every character outside ASCII letters, digits, space and é, è, à, ç with an underscore,
 * keeping the length; "a-b!" becomes "a_b_".
 */
using Zalnorel.Global;
using Zalnorel.Tools;

public class TextUtils
{
    public static string FixAlphaNumeric(string str){
        string tmpStr = "";
        for(int i=0;i<str.Length;i++){
            if( (str[i]>='0' && str[i]<='9') || (str[i]>='A' && str[i]<='Z') || (str[i]>='a' && str[i]<='z') || str[i]==' ' || str[i]=='é' || str[i]=='è' || str[i]=='à' || str[i]=='ç'  ) 
                tmpStr+=str[i];
            else
                tmpStr+="_";
        }
        return tmpStr;
    }
}
