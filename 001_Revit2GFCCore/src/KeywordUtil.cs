/*
 * Chooses a GLD type and a profession for a Revit element from its category, family and symbol
 * names, using keyword and configuration tables on RevitModel.Current(). GetGLDType narrows the
 * candidate types by category, then by keywords found in the symbol or family, then by professions
 * inferred from the same names. Where a stage finds no match, it falls back to the first
 * candidate. Results depend on the current product name and on the table contents held by the
 * shared model.
 */
using Autodesk.Revit.DB;
using Revit2GFCModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Revit2GFCCore
{
    public static class KeywordUtil
    {
      
        /// <summary>
        /// Returns the candidate types with the most keywords matched in name, keeping among equal
        /// counts only those with the greatest total keyword length. Example: A matching "Valve"
        /// and B matching "Fire" both count 1, but 5 characters beat 4, so only A is returned.
        /// </summary>
        public static List<string> GetGLDTypesByKeyword(HashSet<string> inGLDTypes,string name)
        {
            HashSet<KeywordConfig> _configs = new HashSet<KeywordConfig>(KeywordConfigComparer.Comparer);
            // GGJ, GCL and GQI use KeywordTable as it is. GMP merges every list in KeywordTableGTJ
            // into one set deduplicated by KeywordConfigComparer. Any other product leaves the set
            // empty and yields an empty result.
            switch (RevitModel.Current().ProductName)
            {
                case "GGJ":
                case "GCL":
                case "GQI":
                    _configs = RevitModel.Current().KeywordTable;
                    break;
                case "GMP":
                    foreach (var item in RevitModel.Current().KeywordTableGTJ)
                    {
                        foreach (var _item in item.Value)
                        {
                            _configs.Add(_item);
                        }
                    }
                    break;
            }
            var res = new Dictionary<string,List<string>>();
            List<string> satisfiedGLDTypes = new List<string>();
            var filterGLDTypes = new List<string>() { "Valve_Flange(PS)", "Valve_Flange(Fire)" };
            foreach (var config in _configs)
            {
                foreach (var keyword in config.Keywords)
                {
                    if (string.IsNullOrEmpty(keyword))
                    {
                        continue;
                    }
                    // Several configs for the same type add their keywords to one list, so counts
                    // accumulate per type.
                    if (name.Contains(keyword) && inGLDTypes.Contains(config.NORMERIXType))
                    {
                        if (res.ContainsKey(config.NORMERIXType))
                        {
                            res[config.NORMERIXType].Add(keyword);
                        }
                        else
                        {
                            var _lst = new List<string>() { keyword };
                            res[config.NORMERIXType] = _lst;
                        }
                    }
                }
            }
            // Types with fewer keywords than the first entry after sorting are never considered
            // below, since only equal counts are compared.
            var _sortedDic =res.OrderByDescending(s => s.Value.Count).ToDictionary(s=>s.Key,s=>s.Value);
            int keywordCount = 0;
            int keywordCharCount = 0;
            for (int i = 0 ; i < _sortedDic.Count; i++)
            {
                if (i==0)
                {
                    satisfiedGLDTypes.Add(_sortedDic.ElementAt(i).Key);
                    keywordCount = _sortedDic.ElementAt(i).Value.Count;
                    foreach (var item in _sortedDic.ElementAt(i).Value)
                    {
                        keywordCharCount += item.Length;
                    }
                }
                else
                {
                    if(keywordCount== _sortedDic.ElementAt(i).Value.Count)
                    {

                        int newKeywordCharCount = 0;
                        foreach (var item in _sortedDic.ElementAt(i).Value)
                        {
                            newKeywordCharCount += item.Length;
                        }
                        if (newKeywordCharCount == keywordCharCount)
                            satisfiedGLDTypes.Add(_sortedDic.ElementAt(i).Key);
                        else if(newKeywordCharCount > keywordCharCount)
                        {
                            // A longer total replaces everything kept so far and raises the bar
                            // for later ties; a shorter one is ignored.
                            satisfiedGLDTypes.Clear();
                            satisfiedGLDTypes.Add(_sortedDic.ElementAt(i).Key);
                            keywordCharCount = newKeywordCharCount;

                        }

                    }
                }
            }
            return satisfiedGLDTypes;

        }
        /// <summary>
        /// 当出现同级类别时应该返回哪个
        /// </summary>
        public static string GetGLDType(string category, string family, string symbol, params string[] additionals)
        {
            var inGLDTyps = GetGLDTypeByCategory(category, additionals);
            if (inGLDTyps == null || inGLDTyps.Count<1)
            {
                return string.Empty;
            }
            else if (inGLDTyps.Count ==1)
            {
                return inGLDTyps.ElementAt(0);
            }
            // Symbol is tried before family; when neither name hits a keyword, the fallback is the
            // first candidate the set enumerates.
            var gldTypes = GetGLDTypesByKeyword(inGLDTyps,symbol);
            if(gldTypes.Count==0)
            {
                gldTypes = GetGLDTypesByKeyword(inGLDTyps, family);
            }
            if(gldTypes.Count==0)
            {
                return inGLDTyps.ElementAt(0);
            }
            var profession = GetProfession(category, family, symbol);
            // ProfessionTable rows are checked in order. The first row whose profession equals an
            // inferred one, ignoring case, and that lists one of the keyword winners decides,
            // taking the winners in their list order.
            foreach (var item in RevitModel.Current().ProfessionTable)
            {
                if(profession.Exists(e=> string.Compare(e,item.Profession,true)==0))
                {
                    foreach (var gldType in gldTypes)
                    {
                        if (item.GLDTypes.Contains(gldType))
                        {
                            return gldType;
                        }
                    }
                 
                }
            }
           
            // Without a profession match, the first keyword winner is returned.
            return gldTypes[0];
        }
        /// <summary>
        /// 通过族名称获取匹配专业
        /// </summary>
        public static List<string> GetProfession(string category, string family, string symbol)
        {
            // Falls back from symbol to family to category, stopping at the first name that hits
            // any profession keyword; an empty list means none did.
            var profession = GetProfessionByKeyword(symbol);
            if(profession.Count==0)
                profession = GetProfessionByKeyword(family);
            if(profession.Count == 0)
                profession = GetProfessionByKeyword(category);
            return profession;
        }
        public static List<string> GetProfessionByKeyword( string name)
        {
            var res = new Dictionary<string, int>();
            List<string> satisfiedProfessions = new List<string>();
            foreach (var config in RevitModel.Current().ProfessionKeywordTable)
            {
                int matchKeyword = 0;
                foreach (var keyword in config.Keywords)
                {
                    if (string.IsNullOrEmpty(keyword))
                    {
                        continue;
                    }
                    if (name.Contains(keyword))
                    {
                        matchKeyword++;
                    }
                }
                if(matchKeyword!=0)
                {
                    // A later config with the same profession and a non-zero count overwrites the
                    // earlier count rather than adding to it.
                    res[config.Profession] = matchKeyword;
                }
            }
            var _sortedDic = res.OrderByDescending(s => s.Value).ToDictionary(s => s.Key, s => s.Value);
            int keywordCount = 0;
          
            // Keeps every profession tied at the highest match count; for example, counts 2, 2 and
            // 1 return the two professions with 2.
            for (int i = 0; i < _sortedDic.Count; i++)
            {
                if (i == 0)
                {
                    satisfiedProfessions.Add(_sortedDic.ElementAt(i).Key);
                    keywordCount = _sortedDic.ElementAt(i).Value ;
                }
                else
                {
                    if (keywordCount == _sortedDic.ElementAt(i).Value)
                    {
                        satisfiedProfessions.Add(_sortedDic.ElementAt(i).Key);
                    }
                }
            }
            return satisfiedProfessions;

        }
     
        public static HashSet<string> GetGLDTypeByCategory(string category, params string[] additionals)
        {
            HashSet<string> res = new HashSet<string>();
            foreach (var itemConfig in RevitModel.Current().GCLTypeConfigTable)
            {
                // Only the first row whose name equals the category, ignoring case, supplies the
                // starting set.
                if (string.Compare(itemConfig.CategoryName, category, true)==0)
                {
                    res.UnionWith(itemConfig.GLDTypes);
                    break;
                }
            }
            if (res.Count<1)
                return res;
            if (additionals != null)
            {
                foreach (var item in additionals)
                {
                    // Every row named like an additional narrows the set by intersection, so
                    // {A,B,C} with a row listing {B,C,D} becomes {B,C}. An additional that matches
                    // no row changes nothing.
                    foreach (var itemConfig in RevitModel.Current().GCLTypeConfigTable)
                    {
                        if (string.Compare(itemConfig.CategoryName, item, true) == 0)
                        {
                            res.IntersectWith(itemConfig.GLDTypes);
                        }

                    }
                }
            }
            return res;
        }
    }
}
