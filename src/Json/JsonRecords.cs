/*
 * Decodes byte-oriented instrument responses into named rows, exports them as CSV text or Excel
 * sections, and writes JSON measurement logs checked against a schema. MFT_JsonRecord holds an
 * MftRecord layout whose first group describes the response header. Set_Values decodes that
 * header, reads the function and subfunction codes from it, then fills each later group whose
 * codes match and marks those groups measured. Clear_Values resets this state between responses,
 * and getCsvString and Get_Results read only measured groups. JsonRecordsLog, Measurement and
 * TestStep form the log document that JsonNetSerializer writes to an NLog logger and validates
 * through JsonSchemaValidator.
 */
using MFTSoftware.RecordTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Linq;
using NLog;
using NLog.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace MFTSoftware.Json
{
    class MFT_JsonRecord
    {


        public MFT_JsonRecord() { }

        private string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        public MftRecord mft_record { get; set; }

        public bool Check_Json()
        {
           
            return true;
        }
        /// <summary>
        /// Prepares for the next response: every group becomes unmeasured and used rows lose their
        /// value. Unused rows keep theirs.
        /// </summary>
        public void Clear_Values()
        {
            foreach (Group group in mft_record.record.groups)
            {
                group.measured = false;
                foreach (Row result in group.results.rows)
                {
                    if (result.used)
                        result.value = null;
                }
            }
        }
        /// <summary>
        /// Decodes one response. Group 0 is always decoded and marked measured, and the function
        /// and subfunction codes read from it decide which other groups are decoded.
        /// </summary>
        public void Set_Values(byte[] response)
        {
            UInt16 function_code = 0;
            UInt16 subFunction_code = 0;
            FactoryRecordType.DataRecType sub_fun_type = FactoryRecordType.DataRecType.DNU;

            mft_record.record.groups[0].measured = true;
                foreach (Row result in mft_record.record.groups[0].results.rows)
                {
                // Every header row is decoded whether or not it is used. Its position is a byte
                // index into response.
                result.value = FactoryRecordType.Interpret(result.type, response, result.position, result.min, result.max);
                // The function row's decoded text becomes its display name, and its value is
                // replaced by the raw code in decimal; a byte of 0x82 gives the value "130". The
                // same byte picks the type used below to name the subfunction, and any byte not
                // listed leaves that type as DNU.
                if (result.label=="function")
                {
                    result.name = result.value;
                    function_code = response[result.position];
                    result.value = function_code.ToString();
                    switch (response[result.position])
                    {
                        case 0x7f: sub_fun_type = FactoryRecordType.DataRecType.MFT_RPE_SUBFUNCTION; break;
                        case 0x80: sub_fun_type = FactoryRecordType.DataRecType.MFT_CONT_SUBFUNCTION; break;
                        case 0x82: sub_fun_type = FactoryRecordType.DataRecType.MFT_LINE_SUBFUNCTION; break;
                        case 0x83: sub_fun_type = FactoryRecordType.DataRecType.MFT_LOOP_SUBFUNCTION; break;
                        case 0x84: sub_fun_type = FactoryRecordType.DataRecType.MFT_RCD_SUBFUNCTION; break;
                            default: break;
                    }
                }
                // sub_fun_type is chosen only once the function row has been processed, so the
                // function row must come before the subfunction row in rows. The decoded value
                // must be decimal text from 0 to 255, or Convert.ToByte throws.
                if (result.label == "subfunction")
                {
                    subFunction_code = Convert.ToByte(result.value);
                    result.name = FactoryRecordType.Interpret(sub_fun_type, response, result.position, result.min, result.max);
                }
            }
                foreach(Row result in mft_record.record.groups[0].eval.rows)
                {
                result.value = FactoryRecordType.Interpret(result.type, response, result.position, result.min, result.max);
                // An eval row's number indexes the results row it judges, and its decoded text is
                // copied into that row's evaluation. A number outside the results list throws
                // ArgumentOutOfRangeException.
                mft_record.record.groups[0].results.rows[result.number].evaluation = result.value;
            }
            
            


            // Later groups are matched on function code. More than one group may match, and every
            // match is filled.
            for (int i=1; i < mft_record.record.groups.Count(); i++)
            {
                if (function_code == mft_record.record.groups[i].function_code)
                {
                    // For function codes 0x81 and 0x85 the subfunction is ignored. For any other
                    // code the subfunction must match as well; the continue inside the switch
                    // skips to the next iteration of the for loop.
                    switch (function_code)
                    {
                        case 0x81: break;
                        case 0x85: break;
                        default:
                            if (subFunction_code != mft_record.record.groups[i].subfunction_code)
                            continue;break;
                        
                    }
                    mft_record.record.groups[i].measured = true;
                    foreach (Row result in mft_record.record.groups[i].results.rows)
                    {
                        result.value = FactoryRecordType.Interpret(result.type, response, result.position, result.min, result.max);
                    }
                    // Each group's parameter and evaluation sets may be null, so they are checked
                    // before use; results rows are read without a check.
                    if (mft_record.record.groups[i].parametars != null)
                    {
                        foreach (Row result in mft_record.record.groups[i].parametars.rows)
                        {
                            result.value = FactoryRecordType.Interpret(result.type, response, result.position, result.min, result.max);
                        }
                    }
                    if (mft_record.record.groups[i].eval!= null)
                    {
                        foreach (Row result in mft_record.record.groups[i].eval.rows)
                        {
                            result.value = FactoryRecordType.Interpret(result.type, response, result.position, result.min, result.max);
                            mft_record.record.groups[i].results.rows[result.number].evaluation = result.value;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds one line starting "Record: " from the measured groups in order. The function row
        /// adds its name. The subfunction row adds "; " when its value is "0", otherwise ":" plus
        /// its name and "; ". Other rows add "name:value;  ". A function named F with subfunction 0
        /// and a row V=5 gives "Record: F; V:5;  ".
        /// </summary>
        public string getCsvString()
        {
            string rez = "Record: ";
           
            foreach (Group group in mft_record.record.groups)
            {
                if (group.measured)
                {
                    foreach (Row row in group.results.rows)
                    {
                        if (row.label == "function")
                            rez += row.name;
                        else if (row.label == "subfunction")
                        {
                            if (row.value == "0")
                            rez += "; ";
                            else
                                rez += ":" + row.name + "; ";
                        }
                        else
                            rez += row.name + ":" + row.value + ";  ";
                    }
                    

                }

            }

            return rez;
        }
        /// <summary>
        /// Copies group 0 into header whatever its measured flag. Only the first measured group
        /// after it is copied into test_result, and the loop stops at that group whether or not it
        /// has parameters.
        /// </summary>
        public MFT_RecordForExcel Get_Results()
        {
            MFT_RecordForExcel rez = new MFT_RecordForExcel();
            
                rez.header.name = mft_record.record.groups[0].name;
                foreach (Row row in mft_record.record.groups[0].results.rows)
                {
                    rez.header.results.Add(new MFT_ExcelRow());
                    rez.header.results[rez.header.results.Count - 1].name = row.name;
                    rez.header.results[rez.header.results.Count - 1].value = row.value;
                    rez.header.results[rez.header.results.Count - 1].unit = row.unit;
                    rez.header.results[rez.header.results.Count - 1].evaluation = row.evaluation;
                }
            
            for (int i = 1; i < mft_record.record.groups.Count(); i++)
            {

                if (mft_record.record.groups[i].measured)
                {
                    rez.test_result.name = mft_record.record.groups[i].name;

                    foreach (Row row in mft_record.record.groups[i].results.rows)
                    {
                        rez.test_result.results.Add(new MFT_ExcelRow());
                        rez.test_result.results[rez.test_result.results.Count - 1].name = row.name;
                        rez.test_result.results[rez.test_result.results.Count - 1].value = row.value;
                        rez.test_result.results[rez.test_result.results.Count - 1].unit = row.unit;
                        rez.test_result.results[rez.test_result.results.Count - 1].evaluation = row.evaluation;
                    }

                    if (mft_record.record.groups[i].parametars == null)
                        break;



                    foreach (Row row in mft_record.record.groups[i].parametars.rows)
                    {
                        // For function codes 0x82 and 0x83 whose first parameter is named "Type",
                        // some rows are left out by name: Time, Current and Limit when Type is
                        // "off", and Time and Current when Type is "custom". Every other parameter
                        // row is copied.
                        if (((mft_record.record.groups[i].function_code == 0x82)
                            || (mft_record.record.groups[i].function_code == 0x83))
                        && (mft_record.record.groups[i].parametars.rows[0].name == "Type")
                        && (((mft_record.record.groups[i].parametars.rows[0].value == "off") && ((row.name == "Time") || (row.name == "Current") || (row.name == "Limit")))
                        || ((mft_record.record.groups[i].parametars.rows[0].value == "custom") && ((row.name == "Time") || (row.name == "Current")))))
                        { }
                        else
                        {
                            rez.test_result.parametars.Add(new MFT_ExcelRow());
                            rez.test_result.parametars[rez.test_result.parametars.Count - 1].name = row.name;
                            rez.test_result.parametars[rez.test_result.parametars.Count - 1].value = row.value;
                            rez.test_result.parametars[rez.test_result.parametars.Count - 1].unit = row.unit;
                            rez.test_result.parametars[rez.test_result.parametars.Count - 1].evaluation = row.evaluation;
                        }
                    }
                    break;
                }
            }
            return rez;
        }

        public class MftRecord
        {
            public MftRecord() { }
            public string file_name { get; set; }
            public string file_version { get; set; }
            public TestRecord record { get; set; }
            public List<MFT_CsvOrder> csv_order { get; set; }
            public List<MFT_ExcelOrder> excel_order { get; set; }
            public List<MFT_JsonOrder> json_order { get; set; }

        }
        public class TestRecord
        {
            public TestRecord() { }
            
            public Int32 length { get; set; }
            public string first_address { get; set; }
            public string total_rec_num_address { get; set; }
            public string model_address { get; set; }
            public string fw_version_address { get; set; }
            public string special_fw_version_address { get; set; }
            public string language_address { get; set; }
            public List<Group> groups { get; set; }

        }
        /// <summary>
        /// One decoded field. position is the byte offset passed to Interpret, number links an eval
        /// row to the results row it judges, and value, name and evaluation are filled during
        /// decoding.
        /// </summary>
        public class Row
        {
            public Row() { }
            public string label { get; set; }
            public string name { get; set; }
            public int number { get; set; }
            public int byte_length { get; set; }
            public int position { get; set; }
            public FactoryRecordType.DataRecType type { get; set; }
            public string min { get; set; }
            public string max { get; set; }
            public string unit { get; set; }
            public bool used { get; set; }
            public string value { get; set; }
            public string evaluation { get; set; }
        }
        /// <summary>
        /// function_code and subfunction_code select this group in Set_Values. measured records
        /// whether the latest response filled it and gates the exports.
        /// </summary>
        public class Group
        {
            public Group() { }
            public string name { get; set; }
            public int function_code { get; set; }
            public int subfunction_code { get; set; }
            public bool measured { get; set; }
            public Results results { get; set; }
            public Params parametars { get; set; }
            public Eval eval { get; set; }
        }
        public class Results
        {
            public Results() { }
            public List<Row> rows { get; set; }
        }
        public class Params
        {
            public Params() { }
            public List<Row> rows { get; set; }
        }
        public class Eval
        {
            public Eval() { }
            public List<Row> rows { get; set; }
        }
        public class MFT_CsvOrder
        {
            public MFT_CsvOrder() { }
            public string label { get; set; }
        }
        public class MFT_ExcelOrder
        {
            public MFT_ExcelOrder() { }
            public string label { get; set; }
        }
        public class MFT_JsonOrder
        {
            public MFT_JsonOrder() { }
            public string label { get; set; }
        }

        /// <summary>
        /// The constructor creates header and test_result empty, so Get_Results can append rows
        /// straight away.
        /// </summary>
        public class MFT_RecordForExcel
        {
            public MFT_ExcelSection header;
            public MFT_ExcelSection test_result;
            public MFT_RecordForExcel()
            {
                header = new MFT_ExcelSection();
                test_result = new MFT_ExcelSection();
            }
        }
        public class MFT_ExcelSection
        {
            public MFT_ExcelSection()
            {
                results = new List<MFT_ExcelRow>();
                parametars = new List<MFT_ExcelRow>();
            }
            public string name { get; set; }
            public List<MFT_ExcelRow> results { get; set; }
            public List<MFT_ExcelRow> parametars { get; set; }
        }
        public class MFT_ExcelRow
        {
            public MFT_ExcelRow() { }
            public string name { get; set; }
            public string unit { get; set; }
            public string value { get; set; }
            public string evaluation { get; set; }
        }
    }

    //-----------------------------------JSON RECORD LOG --------------------------

    public class JsonRecordsLog
    {
        public string file_version { get; set; }
        public string instrument_sn { get; set; }
        public string session_id { get; set; }
        /// <summary>
        /// Json.NET uses the property name as the JSON key by default. Renaming this property
        /// changes the key written to the log and checked by schema validation.
        /// </summary>
        public List<Measurement> measuerements { get; set; }
        /// <summary>
        /// The format version that setUpHeader writes into every log header.
        /// </summary>
        private string jsonfileVersion = "1.00";

        public JsonRecordsLog()
        {
            measuerements = new List<Measurement>();           

        }

        /// <summary>
        /// Fills the header before serialization. file_version always becomes the fixed constant;
        /// callers supply only the serial number and session id.
        /// </summary>
        public void setUpHeader(string instrument_sn, string session_id)
        {
            file_version = jsonfileVersion;
            this.instrument_sn = instrument_sn;
            this.session_id = session_id;
        }
    }
    public class Measurement
    {
        public string record_num { get; set; }
        public string date { get; set; }
        public string overall_result { get; set; }
        public string device_class { get; set; }
        public List<TestStep> test_steps { get; set; }        

        public Measurement()
        {
            test_steps = new List<TestStep>();            
        }
    }
    /// <summary>
    /// Every field starts as "NOT_USED", so a partly filled step still serializes all its fields.
    /// getJsonMeasurement treats a result of "" differently from this default.
    /// </summary>
    public class TestStep
    {
        public string name { get; set; }
        public string value { get; set; }
        public string unit { get; set; }
        public string param { get; set; }
        public string limit { get; set; }
        public string result { get; set; }

        public TestStep()
        {
            name = "NOT_USED";
            value = "NOT_USED";
            unit = "NOT_USED";
            param = "NOT_USED";
            limit = "NOT_USED";
            result = "NOT_USED";
        }
    }
    
    /// <summary>
    /// Validates a JSON string against a schema file. The relative schema path is resolved by
    /// File.Exists and StreamReader against the process's current directory.
    /// </summary>
    class JsonSchemaValidator
    {
        private bool loadedOK;
        private ValidateRequest request;
        private string schemaJsonFilePath = "Data_records/jsonRecord.schema.json";
        private string myschemaJson = "";

        public JsonSchemaValidator(string json)
        {
            request = new ValidateRequest();
            // If the file is missing, loadedOK is false and myschemaJson stays as initialized;
            // Validate still runs with that text.
            loadedOK = Load_Json(schemaJsonFilePath);
            request.Schema = myschemaJson;
            request.Json = json;
        }

        private bool Load_Json(string jsonPath)
        {
            if (!File.Exists(jsonPath))
                return false;

            using (StreamReader reader = new StreamReader(jsonPath))
                myschemaJson = reader.ReadToEnd();
            return true;
        }

        public ValidateResponse Validate()
        {
            // The schema and the document are parsed on every call. Malformed text throws instead
            // of returning a failed response, and SerializeRecordsToJson's catch turns that into
            // false.
            var schema = JSchema.Parse(request.Schema);
            IList<ValidationError> validationEvents;

            // The out overload of IsValid gathers the validation errors into validationEvents,
            // which are returned alongside the result.
            var validationResult = JToken.Parse(request.Json).IsValid(schema, out validationEvents);

            return new ValidateResponse
            {
                Valid = validationResult,
                Errors = validationEvents
            };
        }
    }
    public class ValidateRequest
    {
        public string Json { get; set; }
        public string Schema { get; set; }
    }
    public class ValidateResponse
    {
        public bool Valid { get; set; }
        public IList<ValidationError> Errors { get; set; }
    }

    class JsonNetSerializer
    {
        /// <summary>
        /// Logger for json logging.
        /// </summary>
        private static Logger loggerJson = LogManager.GetLogger("Json");

        /// <summary>
        /// Logger for json records logging.
        /// </summary>
        private static Logger loggerJsonRecords = LogManager.GetLogger("JsonRecords");

        /// <summary>
        /// Serializes object to JSON logger.
        /// </summary>
        /// <param name="value">Object that will be serialized.</param>
        /// <param name="deviceId">Device ID.</param>
        /// <returns>True/false.</returns>
        public static bool SerializeObject(Object value, string deviceId)
        {

            // Variables is a single dictionary on the shared configuration, so the device id set
            // here stays in effect for later log calls until another call replaces it.
            try
            {
                //select current device config
                LogManager.Configuration.Variables["DeviceId"] = deviceId;

                //serialize object for JSON
                var strValue = JsonConvert.SerializeObject(value, Formatting.Indented);

                //log JSON
                loggerJson.Info(strValue);
            }
            catch (Exception e)
            {
                // Failures go to NLog's internal logger rather than loggerJson, so they never
                // enter the JSON log itself.
                InternalLogger.Error(e, "Error when custom JSON serialization");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Serializes records to JSON logger and validates them against the schema.
        /// </summary>
        /// <param name="value">Object that will be serialized.</param>
        /// <param name="deviceId">Device ID.</param>
        /// <returns>True/false.</returns>
        public static bool SerializeRecordsToJson(Object value, string deviceId)
        { 


            try
            {
                //select current device config
                LogManager.Configuration.Variables["DeviceId"] = deviceId;

                //serialize object for JSON
                
                var strValue = JsonConvert.SerializeObject(value, Formatting.Indented);

                //log JSON
                loggerJsonRecords.Info(strValue);
                // The text is logged before it is validated, so a record that fails the schema is
                // still in the log; the false return only reports the failure.
                JsonSchemaValidator jsonValid = new JsonSchemaValidator(strValue);
                ValidateResponse response=jsonValid.Validate();
                if (!response.Valid)
                {
                    // Each schema error message is written to the internal logger separately.
                    foreach (var error in response.Errors)                   
                        InternalLogger.Error(error.Message, "Error with JSON records serialization");
                    return false;
                }
            }
            catch (Exception e)
            {
                InternalLogger.Error(e, "Error with JSON records serialization");
                return false;
            }

            return true;
        }
    }
}
