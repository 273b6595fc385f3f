using System;
using System.Collections.Generic;
using System.Linq;
using CommunicationUnit.Answers;
using CommunicationUnit.Exceptions;
using CommunicationUnit.Properties;
using CommunicationUnit.Commands;
using System.Xml;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// Реализует работу класса Communicator с данными, поступающими из командной строки, с файлов XML и от 
/// приложений на других языках.
/// </summary>
namespace CommunicationUnit
{
    /// <summary>
    /// Служащий для работы с CUDLL одиночка. 
    /// </summary>
    public class Runner
    {
        /// <summary>
        /// Year, month, day, hour, minute, second and milliseconds, e.g. "2024.03.15 09:05:07:042".
        /// </summary>
        private const string TIMESTAMP_FORMAT = "{0:d4}.{1:d2}.{2:d2} {3:d2}:{4:d2}:{5:d2}:{6:d3}"; //!< Формат временной отметки.

        private const string ATTRIBUTE_NAME_COMMAND = "command"; //!< Аттрибут XML - Комманда.
        private const string ATTRIBUTE_NAME_NAME = "name"; //!< Аттрибут XML - Имя.

        private const string ELEMENT_NAME_CONFIGURATION = "configuration"; //!< Элемент XML - Конфигурация.
        private const string ELEMENT_NAME_CLASS = "class"; //!< Элемент XML - Комманда/Класс.
        private const string ELEMENT_NAME_PROPERTY = "property"; //!< Элемент XML - Свойство.

        /// <summary>
        /// Состояние объекта.
        /// </summary>
        public enum State
        {
            Initial = 0, //!< Начальное. Может принимать новые комманды.
            Executing = 1, //!< Выполняет комманду. Не может принимает новые комманды.
            Aborting = 2 //!< Прерывает выполняющуюся комманду. Не не может принимает новые комманды.
        }

        /// <summary>
        /// Внутренний объект для реализации одиночки.
        /// </summary>
        private static Runner instance = new Runner();

        /// <summary>
        /// Возвращает единственный экземпляр объекта.
        /// </summary>
        public static Runner Instance { get { return instance; } }

        private State currentState; //!< Состояние объекта.

        /// <summary>
        /// Уведомляет об утерянном соединении с IUT.
        /// </summary>
        public event ConnectionLostHandler ConnectionLost
        {
            add
            {
                // Lock-free add: retries Delegate.Combine until no other thread has replaced the
                // handler list in between.
                ConnectionLostHandler handler = connectionLost;
                ConnectionLostHandler assumed;

                do
                {
                    assumed = handler;
                    ConnectionLostHandler newHandler = (ConnectionLostHandler)Delegate.Combine(assumed, value);
                    handler = Interlocked.CompareExchange(ref connectionLost, newHandler, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                // Same compare-and-swap loop as add, so concurrent subscribe and unsubscribe never
                // lose a handler.
                ConnectionLostHandler handler = connectionLost;
                ConnectionLostHandler assumed;
                do
                {
                    assumed = handler;
                    ConnectionLostHandler newHandler = (ConnectionLostHandler)Delegate.Remove(assumed, value);
                    handler = Interlocked.CompareExchange(ref connectionLost, newHandler, assumed);
                }
                while (handler != assumed);
            }
        }

        /// <summary>
        /// Событие используется для информирования об окончании выполнении текущей комманды.
        /// </summary>
        private System.Threading.AutoResetEvent commandCompletedEvent = new System.Threading.AutoResetEvent(false);

        private ConnectionLostHandler connectionLost; //!< Уведомляет об утерянном соединении с IUT.
        private object lockObject = new object(); //!< Объект для блокировки методов для асинхронных вызовов.

        /// <summary>
        /// Стандартный конструктор. Попытка создать больше одного экземпляра 
        /// класса с помощью этого конструктора приведет к ошибке.
        /// </summary>
        private Runner()
        {
            var onConnectionLost = new ConnectionLostHandler(message =>
            {
                lock (lockObject)
                {
                    // The state is set to Initial before Abort, so Abort sees no executing command
                    // and does not block waiting for one.
                    currentState = State.Initial;
                }
                Abort();

                // Уведосить подписчиков об утерянном соединении.
                var eventCopy = connectionLost;
                if (eventCopy != null)
                {
                    eventCopy(message);
                }
                Logger.Log.InfoFormat("CU <-     # Connection lost: {0}", message);
            });

            Communicator communicator = Communicator.Instance;
            communicator.ConnectionLost += onConnectionLost;
        }

        /// <summary>
        /// Отключается от сервера IUT.
        /// </summary>
        public void Disconnect()
        {
            Communicator.Instance.Disconnect();
        }

        /// <summary>
        /// Прерывает выполняющиюся комманду.
        /// </summary>
        public void Abort()
        {
            Logger.Log.Debug("Aborting");
            bool currentExecuting = false;
            lock (lockObject)
            {
                // Reading and setting the state in one lock means only one caller observes
                // Executing and waits.
                currentExecuting = (currentState == State.Executing);
                currentState = State.Aborting;
                if (currentExecuting)
                {
                    // The event is reset inside the lock, before Execute can set the state back,
                    // so a Set left over from an earlier command does not release the wait early
                    // and the Set of the running command is not cleared.
                    commandCompletedEvent.Reset();
                }
            }
            if (currentExecuting)
            {
                Logger.Log.Info("Waiting current command.");
                // Blocks until Execute signals completion; with no such Set this call does not
                // return.
                var signaled = commandCompletedEvent.WaitOne();
                Logger.Log.InfoFormat("Current command finished. {0}", signaled);
            }
            else
            {
                Logger.Log.Info("No current executing command.");
            }
        }

        /// <summary>
        /// Прерывает выполняющиюся комманду и обрывает соединение с IUT.
        /// </summary>
        public void ForseAbort()
        {
            // Waits for the running command to finish before the communicator connection is
            // dropped.
            Abort();
            Communicator.Instance.Abort();
        }
        /// <summary>
        /// Выполняет комманду и возвращает список встретившихся ошибок для каждой такой комманды.
        /// </summary>
        /// <param name="args">Параметры комманды</param>
        /// <returns>Результат выполнения комманды</returns>
        private IEnumerable<Answer> Execute_inner(String[] args)
        {
            if (args.Length != 0)
            {
                // Execution only proceeds to Executing from Initial; if an abort is pending the
                // state stays Aborting and commands are reported as aborted.
                if (currentState == State.Initial)
                {
                    lock (lockObject)
                    {
                        currentState = State.Executing;
                    }
                }
                Logger.InitLogger();
                Logger.Log.InfoFormat("TF -> CU : {0}", String.Join(" ", args));
                var communicator = Communicator.Instance;

                // One start time is shared by every command in this call, so Timestamp1 is the
                // start of the whole batch, not of each command.
                var start = DateTime.Now;
                List<CommandFactory.CommandData> commands = new CommandFactory(args).Commands;
                foreach (var commandData in commands)
                {
                    Command command = commandData.Command;
                    // Disconnect commands still run during an abort so the connection can be
                    // closed.
                    if (currentState == State.Aborting && !(command is DisconnectCommand))
                    {
                        var commandAbortedErrorAnswer = new CommandAbortedErrorAnswer();
                        var abortEnd = DateTime.Now;
                        commandAbortedErrorAnswer.Timestamp1 = String.Format(TIMESTAMP_FORMAT, start.Year, start.Month, start.Day, start.Hour, start.Minute, start.Second, start.Millisecond);
                        commandAbortedErrorAnswer.Timestamp2 = String.Format(TIMESTAMP_FORMAT, abortEnd.Year, abortEnd.Month, abortEnd.Day, abortEnd.Hour, abortEnd.Minute, abortEnd.Second, abortEnd.Millisecond);
                        Console.WriteLine(commandAbortedErrorAnswer.ToOutMessage());
                        yield return commandAbortedErrorAnswer;
                        continue;
                    }

                    bool shouldReconnect = false;
                    CommunicatorAnswerData answerData = new CommunicatorAnswerData();
                    if (commandData.PreCommands.Count > 0)
                    {
                        // Pre-commands are sent first and their answers feed Init of the main
                        // command.
                        var preCommandAnswers = commandData.PreCommands.Select(precommand => communicator.Send(precommand)).ToList();
                        var answers = preCommandAnswers.Select(preCommandAnswer => preCommandAnswer.Answer);
                        try
                        {
                            commandData.Command.Init(answers.ToList());
                        }
                        catch (InvalidInputAnswerException e)
                        {
                            command = new InvalidInputErrorCommand(args.Aggregate((buf, d) => buf + " " + d), e.Message);
                            // On a bad device answer the first pre-command answer is reported, and
                            // the main command is not sent.
                            answerData = preCommandAnswers.ElementAt(0);
                            shouldReconnect = true;
                        }
                        catch (ArgumentException e)
                        {
                            command = new InvalidInputErrorCommand(args.Aggregate((buf, d) => buf + " " + d), e.Message);
                        }
                    }

                    if (!shouldReconnect)
                    {
                        if (command is ActionCommand)
                        {
                            var actionStart = DateTime.Now;
                            answerData = new CommunicatorAnswerData(((command as ActionCommand).Action(communicator)), actionStart, DateTime.Now);

                            if (command is ConnectCommand)
                            {
                                // A successful manual connect turns off automatic connection
                                // management; a failed one restores it.
                                if (answerData.Answer != null && answerData.Answer is OkAnswer)
                                {
                                    communicator.AutoConnectionManagement = false; // Вручную открыли соединение. Автоматическое управление отключаем.
                                }
                                else
                                {
                                    communicator.AutoConnectionManagement = true; // Не удалось открыть соединения. Возвращаем автоматическое управление
                                }
                            }
                            else if (command is DisconnectCommand)
                            {
                                communicator.AutoConnectionManagement = true;
                            }
                        }
                        else
                        {
                            answerData = communicator.Send(command);
                        }
                    }

                    var end = DateTime.Now;
                    answerData.Answer.Timestamp1 = String.Format(TIMESTAMP_FORMAT, start.Year, start.Month, start.Day, start.Hour, start.Minute, start.Second, start.Millisecond);
                    answerData.Answer.Timestamp2 = String.Format(TIMESTAMP_FORMAT, end.Year, end.Month, end.Day, end.Hour, end.Minute, end.Second, end.Millisecond);

                    // When the pre-command answer was rejected, an extra "Operation=Read"
                    // parameter is appended to the output.
                    var logMessage = answerData.Answer.ToOutMessage() + (shouldReconnect ? "\n" + AnswerFormats.CreateParamString("Operation", "Read") : "");
                    Logger.Log.InfoFormat("Now: {0}", DateTime.Now);
                    Console.WriteLine(logMessage);
                    Logger.Log.DebugFormat("CU -> TF : \n{0}", logMessage);
                    // This is an iterator; nothing runs until the caller enumerates it.
                    yield return answerData.Answer;
                }
            }
        }

        /// <summary>
        /// Выполняет комманду и возвращает список встретившихся ошибок для каждой такой комманды.
        /// </summary>
        /// <param name="args">Параметры комманды</param>
        /// <returns>Результат выполнения комманды</returns>
        public List<Answer> Execute(String[] args)
        {
            // ToList forces all commands to run before the state is reset and the completion event
            // set.
            List<Answer> answers = Execute_inner(args).ToList();

            lock (lockObject)
            {
                currentState = State.Initial;
            }
            // Releases any Abort caller waiting for this command to end.
            commandCompletedEvent.Set();

            return answers;
        }

        /// <summary>
        /// Выполняет комманды из файла и возвращает список встретившихся ошибок для каждой такой комманды.
        /// </summary>
        /// <param name="fileName">имя открытого XML-файла</param>
        /// <returns>Ключ - название комманды, значение - результат выполнения</returns>
        public Dictionary<string, Answer> Execute(String fileName)
        {
            XmlDocument xml = new XmlDocument();
            // No resolver is set, so external entities and DTDs referenced by the file are not
            // fetched.
            xml.XmlResolver = null;
            xml.Load(fileName);

            return Execute(xml);
        }

        /// <summary>
        /// Выполняет комманды из XML и возвращает список встретившихся ошибок для каждой такой комманды.
        /// </summary>
        /// <param name="xml">открытый XML-файл</param>
        /// <returns>Ключ - название комманды, значение - результат выполнения</returns>
        public Dictionary<string, Answer> Execute(System.Xml.XmlDocument xml)
        {
            var dict = new Dictionary<string, Answer>();
            XmlNode configurationNode = null;

            // Find the Configurationg node
            foreach (XmlNode node in xml.ChildNodes)
            {
                if (String.Compare(node.LocalName, ELEMENT_NAME_CONFIGURATION, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    configurationNode = node;
                    break;
                }
            }

            if (configurationNode != null)
            {
                // Process all class nodes in the Configurationg section
                foreach (XmlNode node in configurationNode.ChildNodes)
                {
                    if (String.Compare(node.LocalName, ELEMENT_NAME_CLASS, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Each class element becomes a command line "--name" followed by one
                        // name="value" argument per property element.
                        string commandName = node.Attributes[ATTRIBUTE_NAME_COMMAND].Value;
                        // Build the arguments from this node and its properties
                        List<string> arguments = new List<string>();
                        string firstParameter = String.Format("--{0}", commandName);
                        Console.WriteLine(firstParameter);
                        arguments.Add(firstParameter);
                        foreach (XmlNode propertyNode in node.ChildNodes)
                        {
                            if (String.Compare(propertyNode.LocalName, ELEMENT_NAME_PROPERTY, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                arguments.Add(String.Format(" {0}=\"{1}\"",
                                                            propertyNode.Attributes[ATTRIBUTE_NAME_NAME].Value,
                                                            propertyNode.InnerText));
                            }
                        }

                        // Add a answer to the dictionary

                        string key = commandName;
                        // Repeated command names get underscores appended, e.g. a second
                        // "write-date" is stored as "write-date_".
                        while (dict.ContainsKey(key))
                        {
                            key = String.Format("{0}{1}", key, "_");
                        }

                        // Only the first answer of each class element is kept; ElementAt also
                        // stops the iterator after that answer.
                        Answer answer = Execute_inner(arguments.ToArray()).ElementAt(0);
                        dict.Add(key, answer);

                        // Разрываем соединение с первым же проваленным ответом
                        if ((answer is IncorrectInputErrorAnswer) || (answer is EstablishConnectionErrorAnswer) || (answer is NoRequestAnswerErrorAnswer))
                        {
                            bool needAbort = false;
                            // An unparseable AbortOnConnectionFailed setting is treated as false.
                            if (bool.TryParse(Settings.Default.AbortOnConnectionFailed, out needAbort))
                            {
                                if (needAbort)
                                {
                                    // Resetting to Initial first keeps Abort from waiting for a
                                    // command this thread is itself running; the following
                                    // commands then see Aborting.
                                    currentState = State.Initial;
                                    Abort();
                                }
                            }
                            
                        }
                    }
                }

            }
            lock (lockObject)
            {
                // After all elements, the state returns to Initial and any waiting Abort is
                // released.
                currentState = State.Initial;
            }
            commandCompletedEvent.Set();

            return dict;
        }

        /// <summary>
        /// Импортирует ответы из файла
        /// </summary>
        /// <param name="fileName">имя открытого XML-файла</param>
        /// <returns>ответы</returns>
        public IEnumerable<Answer> Import(String fileName)
        {
            return Importer.Import(fileName);
        }

        /// <summary>
        /// Экспортирует ответы в файлы
        /// </summary>
        /// <param name="writer">поток для записи</param>
        /// <param name="answers">ответ</param>
        public void Export(XmlTextWriter writer, IEnumerable<Answer> answers)
        {
            Importer.Export(writer, answers);
        }
    }
}
