/*
 * Reads a plain-text question file and turns each marked block into a multiple-choice or
 * drag-and-drop question in the exam. Import splits the file into lines, finds header lines,
 * collects each block's body lines and hands them to a type-specific parser. Each parser builds
 * the question's elements, saves the question, then saves a QuestionReference to it and adds that
 * to the exam's group for new questions, saving the group again each time. Errors in one block
 * skip that block; any other error ends the import silently, keeping questions already saved.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using HTMLConverter;

namespace Lorlaria.Data
{
    public class TextQuestionsImporter
    {
        /// <summary>
        /// Matches "--" then Q or M, any uppercase letters or digits, then a space or ')'; "--M1
        /// Left" cleans to "Left".
        /// </summary>
        private static readonly Regex _cleanTextRegex = new Regex(@"--[QM][A-Z0-9]*[ \)]");

        public static void Import(Exam exam, string filename)
        {
            try
            {
                string fileText;
                using (var reader = new StreamReader(filename))
                {
                    fileText = reader.ReadToEnd();
                }
                // Every line ending style is first turned into "\r", and blank lines are dropped,
                // so "a\r\n\r\nb" yields two lines.
                var lines = fileText.Replace("\r\n", "\r").Replace("\n", "\r").Split(new string[] {"\r"}, StringSplitOptions.RemoveEmptyEntries);

                // The group is renamed and saved before any question is parsed.
                exam.QuestionGroupForNewQuestions.Name = "Imported Questions";
                exam.SaveQuestionGroup(exam.QuestionGroupForNewQuestions);

                int i = 0;
                while (i < lines.Length)
                {
                    string line = lines[i];
                    string qName = string.Empty;
                    // A "--Q[q] " line names the next question: "--Q[q] Capitals" gives
                    // "Capitals". The name is used only when the very next line is a question
                    // header.
                    if (line.StartsWith("--Q[q] "))
                    {
                        qName = line;
                        if (qName.IndexOf(' ') > -1) qName = qName.Substring(line.IndexOf(' ') + 1);
                        i++;
                        // A name line as the last line runs past the array; the outer catch then
                        // ends the import.
                        line = lines[i];
                    }
                    // The question type is the text after the header's first space; "--Q-- MC"
                    // gives "MC", while a header with no space keeps the whole header, which
                    // matches neither type.
                    if (line.StartsWith("--Q--") || line.StartsWith("--QM--"))
                    {
                        try
                        {
                            // parse out question type
                            string type = line.Substring(line.IndexOf(' ') + 1);

                            // find the end of this question and parse out the lines
                            i++;
                            var qLines = new List<string>();
                            // Body lines run up to the next name or question header, and i is
                            // moved onto that header. If none follows, i stays on the first body
                            // line and the outer loop then steps through the rest, none of which
                            // starts a question.
                            for (int j = i; j < lines.Length; j++)
                            {
                                if (lines[j].StartsWith("--Q[q] ") || lines[j].StartsWith("--Q--") || lines[j].StartsWith("--QM--"))
                                {
                                    i = j;
                                    break;
                                }
                                qLines.Add(lines[j]);
                            }

                            type = type.ToUpper();
                            // Types are compared uppercased; anything not starting with MC or DR
                            // is skipped without saving.
                            if (type.StartsWith("MC"))
                                ImportMultiChoiceQuestion(exam, qName, type, qLines);
                            else if (type.StartsWith("DR"))
                                ImportDragDropQuestion(exam, qName, qLines);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            catch
            {
                // Failures to read the file or walk its lines end the import quietly.
                return;
            }
        }
        /// <summary>
        /// Parses a drag-and-drop body: marker lines switch the section that later lines go to, and
        /// lines before any marker form the question text. The question gets its text element, one
        /// drop element per drop line, and an empty trailing text element.
        /// </summary>
        private static void ImportDragDropQuestion(Exam exam, string qName, IEnumerable<string> lines)
        {
            string questionText = string.Empty;
            string imageFilename = string.Empty;
            Dock imageDock = Dock.Bottom;
            var dropTexts = new List<string>();
            string explanation = string.Empty;
            string references = string.Empty;
            string l = "";

            foreach (string line in lines)
            {
                // Both spellings of explanation and reference markers are accepted; a marker line
                // itself is never stored.
                if (line == "--EXPLANATION--" || line == "--REFERENCES--" || line == "--IMAGE--" || line == "--2ND-IMAGE--" ||
                    line == "--EXPLAINATION--" || line == "--REFERENCE--" || line == "--SECOND-IMAGE--" || line == "--DROP--")
                {
                    l = line;
                    continue;
                }

                switch (l)
                {
                    case "--EXPLANATION--":
                    case "--EXPLAINATION--":
                        explanation += "\r" + line;
                        break;
                    case "--REFERENCES--":
                    case "--REFERENCE--":
                        references += "\r" + line;
                        break;
                    case "--IMAGE--":
                    case "--SECOND-IMAGE--":
                        imageFilename = line;
                        // Every image marker overwrites the one image, so the last wins; it docks
                        // on top when no question text precedes it.
                        imageDock = string.IsNullOrEmpty(questionText) ? Dock.Top : Dock.Bottom;
                        break;
                    case "--2ND-IMAGE--":
                    case "--DROP--":
                        // Each line under these markers becomes a separate drop label.
                        dropTexts.Add(line);
                        break;
                    default:
                        questionText += "\r" + line;
                        break;
                }
            }

            // A name equal to that literal, ignoring case, becomes empty; the layout settings are
            // fixed for every imported drag-and-drop question.
            var q = new DragDropQuestion
                        {
                            Name = string.Compare(qName, "--Q[r] the dragable components", StringComparison.InvariantCultureIgnoreCase) != 0 ? qName : "",
                            AllowItemMultiUse = false,
                            SideBySide = true,
                            DragStackHorizontal = true,
                            DragZoneWidthPercentage = 0.8,
                            Explanation = TextToFlow(explanation.Trim()),
                            References = TextToFlow(references.Trim())
                        };
            q.Elements.Add(new TextElement { Text = TextToFlow(questionText), ImageFilename = imageFilename, ImageDock = imageDock, Owner = q });

            foreach (string dropText in dropTexts)
            {
                var element = new DropElement { Label = CleanText(dropText), Owner = q };
                q.Elements.Add(element);
            }

            // The trailing element holds empty text, which TextToFlow turns into "<P />".
            q.Elements.Add(new TextElement {Text = TextToFlow(string.Empty), Owner = q});
            exam.SaveQuestion(q);

            // The reference takes q.ID as read after SaveQuestion, and is saved before being added
            // to the group.
            var qRef = new QuestionReference { Owner = q, QuestionId = q.ID };
            exam.SaveQuestionReference(qRef);
            exam.QuestionGroupForNewQuestions.Questions.Add(qRef);
            exam.SaveQuestionGroup(exam.QuestionGroupForNewQuestions);
        }
        private static string CleanText(string text)
        {
            return _cleanTextRegex.Replace(text, "");
        }
        /// <summary>
        /// Parses a multiple-choice body into question text, choices, explanation, references, and
        /// up to two images. Elements are added in order: the question text with the first image,
        /// one choice element per choice, then a trailing text element with the second text and
        /// second image.
        /// </summary>
        private static void ImportMultiChoiceQuestion(Exam exam, string qName, string qType, IEnumerable<string> lines)
        {
            string questionText = string.Empty;
            string imageFilename = string.Empty;
            Dock imageDock = Dock.Bottom;
            string secondText = string.Empty;
            string secondImageFilename = string.Empty;
            Dock secondImageDock = Dock.Bottom;
            var choiceTexts = new List<string>();
            string explanation = string.Empty;
            string references = string.Empty;
            string l = "";

            foreach (string line in lines)
            {
                if (line == "--ANSWERS--" || line == "--EXPLANATION--" || line == "--REFERENCES--" || line == "--IMAGE--" || line == "--2ND-IMAGE--" ||
                    line == "--MC--" || line == "--ANSWER--" || line == "--CHOICES--" || line == "--EXPLAINATION--" || line == "--REFERENCE--" ||
                    line == "--SECOND-IMAGE--" || line == "--DROP--" || line == "--CHOICE--" || line == "--DR--")
                {
                    l = line;
                    // "--MC--" and "--CHOICE--" start one empty choice that the following lines
                    // extend; "--ANSWER--" and "--DR--" act like "--ANSWERS--", where each line is
                    // its own choice.
                    if (l == "--MC--" || l == "--CHOICE--") choiceTexts.Add(string.Empty);
                    if (l == "--ANSWER--" || l == "--DR--") l = "--ANSWERS--";
                    continue;
                }
                switch (l)
                {
                    case "--ANSWERS--":
                    case "--CHOICES--":
                        choiceTexts.Add(line);
                        break;
                    case "--MC--":
                    case "--CHOICE--":
                        // Lines are joined with no separator: "*Blue" then "sky" give "*Bluesky".
                        choiceTexts[choiceTexts.Count - 1] = choiceTexts[choiceTexts.Count - 1] + line;
                        break;
                    case "--EXPLANATION--":
                    case "--EXPLAINATION--":
                        explanation += "\r" + line;
                        break;
                    case "--REFERENCES--":
                    case "--REFERENCE--":
                        references += "\r" + line;
                        break;
                    case "--IMAGE--":
                    case "--SECOND-IMAGE--":
                        // The first image marker fills the main image and any later one the second
                        // image; each docks on top when its text is still empty at that point.
                        if (string.IsNullOrEmpty(imageFilename))
                        {
                            imageFilename = line;
                            imageDock = string.IsNullOrEmpty(questionText) ? Dock.Top : Dock.Bottom;
                        }
                        else
                        {
                            secondImageFilename = line;
                            secondImageDock = string.IsNullOrEmpty(secondText) ? Dock.Top : Dock.Bottom;
                        }
                        break;
                    case "--2ND-IMAGE--":
                    case "--DROP--":
                        // These lines add to the question text until a choice exists, then to the
                        // second text, again without a separator.
                        if (choiceTexts.Count == 0) questionText += line;
                        else secondText += line;
                        break;
                    default:
                        questionText += "\r" + line;
                        break;
                }
            }

            // Flags come from literal substrings of the uppercased type: "MC{)*}" sets
            // MultiAnswer, "MC{)}" sets LimitAnswers, and RandomizeAnswers stays on unless
            // "MC{-)*}" appears.
            var q = new MultiChoiceQuestion
            {
                Name = string.Compare(qName, "--Q[r]--", StringComparison.InvariantCultureIgnoreCase) != 0 ? qName : "",
                Explanation = TextToFlow(explanation.Trim()),
                References = TextToFlow(references.Trim()),
                MultiAnswer = qType.Contains("MC{)*}"),
                LimitAnswers = qType.Contains("MC{)}"),
                RandomizeAnswers = !qType.Contains("MC{-)*}")
            };
            q.Elements.Add(new TextElement { Text = TextToFlow(questionText), ImageFilename = imageFilename, ImageDock = imageDock, Owner = q });

            foreach (string choiceText in choiceTexts)
            {
                // A leading asterisk marks the choice as selected and is stripped: "*Paris" gives
                // text "Paris", selected; "London" stays unselected.
                var element = new TextChoiceElement { Text = TextToFlow(choiceText.TrimStart(new[] { '*' })), Selected = choiceText.StartsWith("*"), Owner = q };
                q.Elements.Add(element);
            }

            // This element is added even when the second text and image are both empty.
            q.Elements.Add(new TextElement { Text = TextToFlow(secondText), ImageFilename = secondImageFilename, ImageDock = secondImageDock, Owner = q });
            exam.SaveQuestion(q);

            var qRef = new QuestionReference { Owner = q, QuestionId = q.ID };
            exam.SaveQuestionReference(qRef);
            exam.QuestionGroupForNewQuestions.Questions.Add(qRef);
            exam.SaveQuestionGroup(exam.QuestionGroupForNewQuestions);
        }

        internal static string TextToFlow(string text)
        {
            // Null or empty text becomes an empty paragraph; any other text goes through the
            // HTML-to-XAML converter.
            return string.IsNullOrEmpty(text) ? "<P />" : HtmlToXamlConverter.ConvertHtmlToXaml(text, true);
        }
    }
}
