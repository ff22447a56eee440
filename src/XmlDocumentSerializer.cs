using System;
using System.Xml;
using System.Globalization;
using System.Runtime.InteropServices;

//============================================================
//  Class :  XmlDocumentSerializer
//============================================================

[ComVisible(false)]
public class XmlDocumentSerializer {
  /// <summary>
  /// Opaque value owned by the caller; the serializer never reads it, only stores and returns it
  /// through GetTag and SetTag.
  /// </summary>
  private Object tag; // связанные данные
  // Поля
  protected XmlReader reader; // объект для чтения из XML-файла
  protected XmlWriter writer; // объект для записи в XML-файл

  /// <summary>
  /// Shared by every instance, so the separator assignments in ReadFrom and WriteTo change it for
  /// all serializers at once.
  /// </summary>
  static protected NumberFormatInfo  usNumberFormat
      = new CultureInfo("en-US").NumberFormat; // для преобразования чисел в строки

  // Конструктор
  public XmlDocumentSerializer() {
  }
// Процедуры

  //
  // Загрузка данных из XML-файла
  //
  virtual protected void ReadHeader() {
  }


  //
  // Загрузка данных из XML-элемента
  //
  virtual protected void ReadBody() {
  }


  //
  // Запись данных в XML-файл
  //
  virtual protected void WriteHeader() {
  }


  //
  // Запись данных в XML-элемент
  //
  virtual protected void WriteBody() {
  }


  //
  // Чтение элемента XML-файла
  //
  protected bool MoveToNextElement() {

    // Ищет первый элемент, следующий за текущей позицией чтения
    while (reader.Read()) {
      // Skips text, whitespace, comments and end tags, so the reader stops on the next start tag
      // even when it belongs to a child.
      if (reader.NodeType == XmlNodeType.Element) {
        return true;
      }
    }
    // Reaching the end of input returns false; callers that ignore the result go on reading
    // attributes at the final reader position.
    return false;
  }


  //
  // Читает из XML-элемента строковый атрибут
  //
  protected String GetAttributeValue(String name) {
    String  value;

    // GetAttribute returns null when the attribute is absent; mapping that to an empty string lets
    // callers test a single value.
    value = reader.GetAttribute(name);
    if (value == null) {
      value = String.Empty;
    }
    return value;
  }


  //
  // Записывает строковый атрибут в XML-элемент
  //
  protected void WriteAttribute(String name, String value) {
    writer.WriteAttributeString(name, value);
  }


  //
  // Читает из XML-элемента целочисленный атрибут
  //
  protected int ReadInt(String name) {
    return ReadIntOrDefault(name, 0);
  }


  //
  // Читает из XML-элемента целочисленный атрибут
  //
  protected int ReadIntOrDefault(String name, int defaultValue) {
    String  value;
    int     result;

    value = GetAttributeValue(name);
    // An absent attribute and one written as an empty string both give the default.
    if (value != String.Empty) {
      try {
        // Parses with the current culture, unlike ReadDouble; any failure, including overflow,
        // falls back to the default instead of throwing.
        result = Int32.Parse(value);
      } catch {
        result = defaultValue;
      }
    } else {
      return defaultValue;
    }
    return result;
  }


  //
  // Записывает целочисленный атрибут в XML-элемент
  //
  protected void WriteInt(String name, int value) {
    WriteAttribute(name, value.ToString());
  }


  //
  // Читает из XML-элемента логический атрибут
  //
  protected bool ReadBool(String name) {
    return ReadBoolOrDefault(name, false);
  }


  //
  // Читает из XML-элемента логический атрибут
  //
  protected bool ReadBoolOrDefault(String name, bool defaultValue) {
    String  value;

    value = GetAttributeValue(name);
    if (value != String.Empty) {
      // Only the exact text "1" counts as true, so "true" or "yes" read as false rather than as
      // the default.
      return (value == "1");
    } else {
      return defaultValue;
    }
  }


  //
  // Записывает логический атрибут в XML-элемент
  //
  protected void WriteBool(String name, bool value) {
    if (value) {
      WriteAttribute(name, "1");
    }
    else {
      WriteAttribute(name, "0");
    }
  }


  //
  // Читает из XML-элемента вещественный атрибут
  //
  protected double ReadDouble(String name) {
    String  value;
    double  result;

    value = GetAttributeValue(name);
    if (value != String.Empty) {
      try {
        // The fixed en-US format keeps files portable across machine locales; an unparsable value
        // reads as 0.
        result = Double.Parse(value, usNumberFormat);
      } catch {
        result = 0;
      }
    } else {
      return 0;
    }
    return result;
  }


  //
  // Читает из XML-элемента вещественный атрибут
  //
  protected double ReadDoubleWithFraction(String name, ref bool isFraction) {
    // The flag lives in a sibling attribute named with a "fract" suffix, e.g. "Width" pairs with
    // "Widthfract"; WriteDoubleWithFraction writes the same pair.
    isFraction = ReadBoolOrDefault((name + "fract"), false);
    return ReadDouble(name);
  }


  //
  // Записывает вещественный атрибут в XML-элемент
  //
  protected void WriteDouble(String name, double value) {

    // Числа всегда передаются на английском языке и
    // с точкой в качестве разделителя целой и дробной части
    WriteAttribute(name, value.ToString(usNumberFormat));
  }


  //
  // Записывает вещественный атрибут в XML-элемент
  //
  protected void WriteDoubleWithFraction(String name, double value, bool isFraction) {
    WriteBool((name + "fract"), isFraction);
    WriteDouble(name, value);
  }


  //
  // Загружает из XML-файла одномерный массив вещественных
  //
  protected void ReadDoubleSeries(String name, DoubleList list) {
    // The name argument is not matched: this reads whatever element comes next, so series must be
    // read in the order they were written.
    MoveToNextElement();
    list.SetCount(ReadInt("Count"));
    String sizes = GetAttributeValue("Sizes");
    String data = GetAttributeValue("Data");
    int length;
    int offset = 0;
    for (int i = 0; i < list.GetCount(); i++) {
      // Each entry has a two-digit length in Sizes, e.g. Sizes "0304" with Data "1.52.25" gives
      // 1.5 and 2.25.
      length = Int32.Parse(sizes.Substring(i * 2, 2));
      list.Values[i] = Double.Parse(data.Substring(offset, length), usNumberFormat);
      offset += length;
    }
  }


  //
  // Загружает из XML-файла одномерный массив действительных
  //
  protected void ReadFloatSeries(String name, FloatList list) {
    MoveToNextElement();
    list.SetCount(ReadInt("Count"));
    String sizes = GetAttributeValue("Sizes");
    String data = GetAttributeValue("Data");
    int length;
    int offset = 0;
    for (int i = 0; i < list.GetCount(); i++) {
      // Same two-digit scheme as the double series; it must stay in step with WriteFloatSeries.
      length = Int32.Parse(sizes.Substring(i * 2, 2));
      list.Values[i] = Single.Parse(data.Substring(offset, length), usNumberFormat);
      offset += length;
    }

  }


  //
  // Загружает из XML-файла одномерный массив целых
  //
  protected void ReadIntSeries(String name, IntList list) {
    MoveToNextElement();
    list.SetCount(ReadInt("Count"));
    String sizes = GetAttributeValue("Sizes");
    String data = GetAttributeValue("Data");
    int length;
    int offset = 0;
    for (int i = 0; i < list.GetCount(); i++) {
      // Integer lengths use one hex digit each, so 10 and 11 characters read as A and B; this
      // must match WriteIntSeries.
      length = Int32.Parse(sizes.Substring(i, 1), NumberStyles.HexNumber);
      // Int32.Parse uses the current culture here, while the writer uses the default ToString.
      list.Values[i] = Int32.Parse(data.Substring(offset, length));
      offset += length;
    }
  }


  //
  // Сохраняет одномерный массив вещественных в XML-файле
  //
  protected void WriteDoubleSeries(String name, DoubleList list) {
    writer.WriteStartElement(name);
    try {
      WriteInt("Count", list.GetCount());
      System.Text.StringBuilder sizesBuilder = new System.Text.StringBuilder(list.GetCount() * 2);
      System.Text.StringBuilder dataBuilder = new System.Text.StringBuilder(list.GetCount());
      String  text;
      for (int i = 0; i < list.GetCount(); i++) {
        text = list.Values[i].ToString(usNumberFormat);
        // The "00" format caps each text at 99 characters; a longer one writes three digits and
        // shifts every later length.
        sizesBuilder.Append(text.Length.ToString("00"));
        dataBuilder.Append(text);
      }
      WriteAttribute("Sizes", sizesBuilder.ToString());
      WriteAttribute("Data", dataBuilder.ToString());
    } finally {
      // The finally block closes the element even when formatting throws, so the writer's nesting
      // stays balanced.
      writer.WriteEndElement();
    }
  }


  //
  // Сохраняет одномерный массив действительных в XML-файле
  //
  protected void WriteFloatSeries(String name, FloatList list) {
    writer.WriteStartElement(name);
    try {
      WriteInt("Count", list.GetCount());
      System.Text.StringBuilder sizesBuilder = new System.Text.StringBuilder(list.GetCount() * 2);
      System.Text.StringBuilder dataBuilder = new System.Text.StringBuilder(list.GetCount());
      String  text;
      for (int i = 0; i < list.GetCount(); i++) {
        text = list.Values[i].ToString(usNumberFormat);
        sizesBuilder.Append(text.Length.ToString("00"));
        dataBuilder.Append(text);
      }
      WriteAttribute("Sizes", sizesBuilder.ToString());
      WriteAttribute("Data", dataBuilder.ToString());
    } finally {
      writer.WriteEndElement();
    }
  }


  //
  // Сохраняет одномерный массив целых в XML-файле
  //
  protected void WriteIntSeries(String name, IntList list) {
    writer.WriteStartElement(name);
    try {
      WriteInt("Count", list.GetCount());
      System.Text.StringBuilder sizesBuilder = new System.Text.StringBuilder(list.GetCount());
      System.Text.StringBuilder dataBuilder = new System.Text.StringBuilder(list.GetCount());
      String  text;
      for (int i = 0; i < list.GetCount(); i++) {
        text = list.Values[i].ToString();
        // One hex digit per value: Data "12345" with Sizes "23" decodes to 12 and 345.
        sizesBuilder.Append(text.Length.ToString("X"));
        dataBuilder.Append(text);
      }
      WriteAttribute("Sizes", sizesBuilder.ToString());
      WriteAttribute("Data", dataBuilder.ToString());
    } finally {
      writer.WriteEndElement();
    }
  }


  //
  // Загружает из XML-файла объект
  //
  protected void ReadChildSerializer(String name, XmlDocumentSerializer child) {
    // The child takes over this reader and moves it forward, so the parent resumes after the
    // child's first element.
    child.ReadFrom(reader, name);
  }


  //
  // Сохраняет в XML-файле объект
  //
  protected void WriteChildSerializer(String name, XmlDocumentSerializer child) {
    child.WriteTo(writer, name);
  }


  //
  // Загрузка данных из XML-файла
  //
  public void ReadFrom(XmlReader xmlReader, String name) {
    // An empty name skips the whole read, and the reader field stays unchanged.
    if (name != String.Empty) {
      // Запоминает объект для чтения из XML-файла
      reader = xmlReader;

      // Устанавливает разделитель целой и дробной части
      usNumberFormat.NumberDecimalSeparator = ".";

      // Ищет открывающийся тег
      MoveToNextElement();

      // Загружает свои данные
      ReadHeader();
      // The header is read before the body, the same order WriteTo uses.
      ReadBody();
    }
  }


  //
  // Запись данных в XML-файл
  //
  public void WriteTo(XmlWriter xmlWriter, String name) {
    // An empty name writes nothing, not even the element.
    if (name != String.Empty) {
      // Запоминает объект для записи в XML-файл
      writer = xmlWriter;

      // Устанавливает разделитель целой и дробной части
      usNumberFormat.NumberDecimalSeparator = ".";

      // Записывает открывающийся тег
      xmlWriter.WriteStartElement(name);

      // Записывает данные
      WriteHeader();
      // Attributes must precede child elements in XmlWriter, so WriteHeader is the place for
      // attributes and WriteBody for nested elements.
      WriteBody();

      // Записывает закрывающийся тег
      writer.WriteEndElement();
    }
  }


  //
  // Возвращает связанные данные
  //
  public Object GetTag() {
    return tag;
  }


  //
  // Устанавливает связанные данные
  //
  public void SetTag(Object value) {
    tag = value;
  }
}
