# The Python side of Universe and ProfileOperation (SolmeVex), run by PythonClassShell under IronPython.
# IronPython has no standard library here, so files go through System.IO and JSON through Newtonsoft.Json.
# Every method returns a str; failures raise, and the C# callers report them.
# A JObject answers attribute look-ups with its own JSON properties, so its .NET members are called
# through the class: JObject.Properties(o), JToken.DeepClone(o).
import clr
clr.AddReference("Newtonsoft.Json")
from System import DateTime
from System.IO import Directory, File, Path
from Newtonsoft.Json import JsonConvert
from Newtonsoft.Json.Linq import JArray, JObject, JToken, JValue

SEARCHED_FIELDS = ["DOCNO", "PARTICULARS", "CLIENTREF1", "CLIENTREF2", "CLIENTREF3", "CLIENTREF4", "CLIENTREF5",
                   "Question", "Option_A", "Option_B", "Option_C", "Option_D", "Option_E"]


def _text(record, name):
    token = record[name]
    return "" if token is None else str(token)


def _line(pairs):
    """One JSON object on one line, its properties in the given order."""
    line = JObject()
    for name, value in pairs:
        line[name] = JValue(value)
    return JsonConvert.SerializeObject(line)


def _json_list(names):
    array = JArray()
    for name in names:
        array.Add(JValue(name))
    return JsonConvert.SerializeObject(array)


def _extract(records, with_answer):
    """The shape of QuestionExtract: {"FlxData":[...]}; without answer, Correct_Option and Option_Reason are blank."""
    data = JArray()
    for record in records:
        copy = JToken.DeepClone(record)
        if not with_answer:
            copy["Correct_Option"] = JValue("")
            copy["Option_Reason"] = JValue("")
        data.Add(copy)
    extract = JObject()
    extract["FlxData"] = data
    return JsonConvert.SerializeObject(extract)


def _matches(record, keywords):
    text = "\n".join([_text(record, name).lower() for name in SEARCHED_FIELDS])
    return all([keyword in text for keyword in keywords.lower().split()])


def _question_records(folder):
    """The records of a question folder's newest FlxJsonFile."""
    if not Directory.Exists(folder):
        return []
    files = [f for f in Directory.GetFiles(folder) if "flxjsonfile" in Path.GetFileName(f).lower()]
    files = [f for f in files if File.ReadAllText(f).strip() != ""]
    if not files:
        return []
    newest = max(files, key=lambda f: (File.GetLastWriteTimeUtc(f), f))
    return list(JObject.Parse(File.ReadAllText(newest))["FlxData"])


def _folders_records(folder):
    records = []
    for question in sorted(Directory.GetDirectories(folder)):
        records.extend(_question_records(question))
    return records


def _extract_records(referencefile):
    return list(JObject.Parse(File.ReadAllText(referencefile))["FlxData"])


def _key_lines(keyfile):
    """The (key, value) pairs of a key file: one {"DOCNO":"text"} a line."""
    pairs = []
    for line in File.ReadAllLines(keyfile):
        if line.strip() != "":
            pair = JObject.Parse(line)
            key = list(JObject.Properties(pair))[0].Name
            pairs.append((key, _text(pair, key)))
    return pairs


def _write_lines(path, lines):
    File.WriteAllText(path, "".join([line + "\n" for line in lines]))


class Universe:
    def __init__(self, dbase, spath):
        self.dbase = dbase
        self.spath = spath

    # The universe and its searches

    def CreateUniverse(self):
        folder = Path.Combine(self.dbase, "Universe")
        Directory.CreateDirectory(folder)
        path = Path.Combine(folder, "Universe.json")
        File.WriteAllText(path, _extract(_folders_records(self.spath), True))
        return path

    def SearchUniverse_with_answer(self, referencefile, keywords):
        return _extract([r for r in _extract_records(referencefile) if _matches(r, keywords)], True)

    def SearchUniverse_no_answer(self, referencefile, keywords):
        return _extract([r for r in _extract_records(referencefile) if _matches(r, keywords)], False)

    def LibraryOrganizer(self, referencefile, keywords):
        folder = Path.Combine(self.dbase, "Universe", "Libraries")
        Directory.CreateDirectory(folder)
        path = Path.Combine(folder, ".".join(keywords.split()) + ".txt")
        lines = ['("%s","%s","%s")' % (_text(r, "DOCNO"), _text(r, "PARTICULARS"), _text(r, "CLIENTREF5"))
                 for r in _extract_records(referencefile) if _matches(r, keywords)]
        _write_lines(path, lines)
        return path

    # Question folders and key files

    def QuestionOrganizer_with_answer(self, folder):
        return _extract(_folders_records(folder), True)

    def QuestionOrganizer_no_answer(self, folder):
        return _extract(_folders_records(folder), False)

    def QuestionsListFromFolderAsKeys(self, keyfile):
        return _json_list([key for key, value in _key_lines(keyfile)])

    def _keyed_records(self, keyfile, docno=None):
        records = []
        for key, value in _key_lines(keyfile):
            if docno is None or key == docno:
                records.extend(_question_records(Path.Combine(self.spath, key)))
        return records

    def DisplayQuestionsFolderAsKeys_with_answer(self, keyfile):
        return _extract(self._keyed_records(keyfile), True)

    def DisplayQuestionsFolderAsKeys_no_answer(self, keyfile):
        return _extract(self._keyed_records(keyfile), False)

    def DisplayQuestionsFolderAsKeys_with_answer_one_ans(self, keyfile, docno):
        return _extract(self._keyed_records(keyfile, docno), True)

    def DisplayQuestionsFolderAsKeys_no_answer_one_ans(self, keyfile, docno):
        return _extract(self._keyed_records(keyfile, docno), False)

    # Files and folders

    def DisplayFileContent(self, path):
        return File.ReadAllText(path)

    def ListFolderContent(self, folder):
        return _json_list(sorted([Path.GetFileName(entry) for entry in Directory.GetFileSystemEntries(folder)]))

    def CopyFileToDirectory(self, file, folder):
        Directory.CreateDirectory(folder)
        target = Path.Combine(folder, Path.GetFileName(file))
        File.Copy(file, target, True)
        return target

    def DeleteExistingFile(self, file):
        if File.Exists(file):
            File.Delete(file)
            return "Deleted " + file
        return "File not found " + file

    # Profiles: dbase/<profiletype>/<profileReferences>/<profileid>

    def _profile(self, profiletype, profileReferences, profileid):
        return "/".join([self.dbase.replace("\\", "/"), profiletype, profileReferences, profileid])

    def CreateProfile(self, profiletype, profileReferences, profileid):
        folder = self._profile(profiletype, profileReferences, profileid)
        Directory.CreateDirectory(folder)
        return folder

    def ListProfileContent(self, profiletype, profileReferences, profileid):
        folder = self._profile(profiletype, profileReferences, profileid)
        return _json_list(sorted([Path.GetFileName(f) for f in Directory.GetFiles(folder)]))

    def _new_set(self, profiletype, profileReferences, profileid, name):
        path = self.CreateProfile(profiletype, profileReferences, profileid) + "/" + name + ".txt"
        if not File.Exists(path):
            File.WriteAllText(path, "")
        return path

    def CreateQuestionSet(self, profiletype, profileReferences, profileid, name):
        return self._new_set(profiletype, profileReferences, profileid, name)

    def CreateAnswerSheet(self, profiletype, profileReferences, profileid, name):
        return self._new_set(profiletype, profileReferences, profileid, name)

    def AddQuestion(self, profiletype, profileReferences, profileid, setfile, docno):
        records = _question_records(Path.Combine(self.spath, docno))
        if not records:
            raise ValueError("No question folder for " + docno)
        line = _line([(docno, _text(records[0], "PARTICULARS"))])
        path = self._profile(profiletype, profileReferences, profileid) + "/" + setfile
        if docno not in [key for key, value in _key_lines(path)]:
            File.AppendAllText(path, line + "\n")
        return line

    def AddAnswer(self, profiletype, profileReferences, profileid, setfile, docno, answer):
        path = self._profile(profiletype, profileReferences, profileid) + "/" + setfile
        pairs = [(key, value) for key, value in _key_lines(path) if key != docno]
        pairs.append((docno, answer))
        _write_lines(path, [_line([pair]) for pair in pairs])
        return _line([(docno, answer)])

    def CreateAnswerSheetForQuestionSet(self, profiletype, profileReferences, profileid, name, questionsetpath):
        path = self._profile(profiletype, profileReferences, profileid) + "/" + name + ".txt"
        _write_lines(path, [_line([(key, "")]) for key, value in _key_lines(questionsetpath)])
        return path

    def AddMarkingScript(self, profiletype, profileReferences, profileid, name, answersetpath):
        path = self._profile(profiletype, profileReferences, profileid) + "/" + name + ".txt"
        lines = [_line([("basename", self.dbase), ("profileReferences", profileReferences), ("profileid", profileid),
                        ("profiletype", profiletype), ("marksheetfile", path), ("answersetfile", answersetpath)])]
        passes = 0
        answers = _key_lines(answersetpath)
        for docno, answer in answers:
            question = _question_records(Path.Combine(self.spath, docno))[0]
            candidate = answer.strip().upper()
            correct = _text(question, "Correct_Option")
            result = "PASS" if candidate != "" and candidate == correct else "FAIL"
            if result == "PASS":
                passes += 1
            lines.append(_line([("docno", docno), ("result", result), ("correctoption", correct),
                                ("candidateoption", candidate), ("answer", answer),
                                ("correctanswer", _text(question, "Option_" + correct) if correct else ""),
                                ("candidateanswer", _text(question, "Option_" + candidate) if candidate else ""),
                                ("question", _text(question, "Question")), ("reason", _text(question, "Option_Reason"))]))
        percentage = "0"
        if answers:
            percentage = ("%.2f" % (passes * 100.0 / len(answers))).rstrip("0").rstrip(".")
        lines.append(_line([("date", DateTime.Now.ToString("yyyy-MM-dd")), ("percentagepass", percentage),
                            ("passes", str(passes)), ("fails", str(len(answers) - passes)), ("answers", str(len(answers)))]))
        _write_lines(path, lines)
        return path
